/* Stand-in for the letter-service client library (AlvavexFairbrieft64.dll) and the service behind it.
   The service keeps its data in the folder named by FAIRBRIEFT_STUB_DIR, else fairbrieft-stub under
   the temp folder (TMPDIR, else /tmp):
     accounts.txt       lines "user password [testflag]"; a test flag other than "0" marks a test account
     bearers.txt        the bearers Login handed out, a line each, so later jobs and processes reuse them
     jobs/<id>.pdf      the uploaded letters, jobs/<id>.settings their settings as Name=Value lines
   Operation Login, Upload (FilePtr and FileSize, else InputFilename), SetSettings and Remove (JobID).
   Execute answers 0, 2 (unknown operation or missing input) or 4 (refused by the service, with its
   JSON in LastServerReply) and sets ErrorCode and ErrorMessage. Proxy and BaseURL values are accepted
   and written to the trace: TraceFilename, when set, gets a line per Execute. */
#include "job.h"
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <sys/stat.h>
#include <unistd.h>

#define AUTHENTICATION "{\"type\":\"AuthenticationException\",\"params\":[]}"
/* What a job carries besides the letter's settings. */
#define NOT_SETTINGS " Username Password Authorization Operation JobID InputFilename FilePtr FileSize BaseURL TraceFilename ErrorCode ErrorMessage LastServerReply IsTestAccount "

typedef struct { Prop* Props; } Job;

static pthread_mutex_t Lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t Done = PTHREAD_COND_INITIALIZER;
static int MaxThreads = 0, Running = 0;

static const char* Get(Job* J, const char* Name)
{
    const char* Value = PropGet(J->Props, Name);
    return Value ? Value : "";
}

static uint32_t Fail(Job* J, uint32_t Code, const char* Reply, const char* Message)
{
    PropPut(&J->Props, "LastServerReply", Reply);
    PropPut(&J->Props, "ErrorMessage", Message);
    return Code;
}

/* Path of Name in the service folder; makes the folder and its jobs folder when missing. */
static void StubPath(char* Path, const char* Name)
{
    char Base[PATH_MAX - 64];
    const char* Dir = getenv("FAIRBRIEFT_STUB_DIR");
    const char* Temp = getenv("TMPDIR");
    if (Dir && *Dir)
        snprintf(Base, sizeof Base, "%s", Dir);
    else
        snprintf(Base, sizeof Base, "%s/fairbrieft-stub", Temp && *Temp ? Temp : "/tmp");
    mkdir(Base, 0777);
    snprintf(Path, PATH_MAX, "%s/jobs", Base);
    mkdir(Path, 0777);
    snprintf(Path, PATH_MAX, "%s/%s", Base, Name);
}

static int KnownBearer(const char* Bearer)
{
    char Path[PATH_MAX], Line[256];
    int Known = 0;
    StubPath(Path, "bearers.txt");
    FILE* F = fopen(Path, "r");
    while (*Bearer && F && !Known && fgets(Line, sizeof Line, F))
    {
        Line[strcspn(Line, "\r\n")] = 0;
        Known = !strcmp(Line, Bearer);
    }
    if (F)
        fclose(F);
    return Known;
}

static uint32_t Login(Job* J)
{
    char Path[PATH_MAX], Line[1024], User[256], Password[256], Test[16], Bearer[33];
    unsigned char Random[16];
    const char* Username = PropGet(J->Props, "Username");
    const char* Given = PropGet(J->Props, "Password");
    if (!Username || !Given)
        return Fail(J, 2, "", "Username and Password are needed");
    StubPath(Path, "accounts.txt");
    FILE* F = fopen(Path, "r");
    int Fields = 0;
    while (F && fgets(Line, sizeof Line, F))
    {
        Fields = sscanf(Line, "%255s %255s %15s", User, Password, Test);
        if (Fields >= 2 && !strcmp(User, Username) && !strcmp(Password, Given))
            break;
        Fields = 0;
    }
    if (F)
        fclose(F);
    if (Fields < 2)
        return Fail(J, 4, AUTHENTICATION, "Wrong user name or password");
    FILE* Source = fopen("/dev/urandom", "rb");
    fread(Random, 1, sizeof Random, Source);
    fclose(Source);
    for (int I = 0; I < 16; I++)
        sprintf(Bearer + 2 * I, "%02x", Random[I]);
    StubPath(Path, "bearers.txt");
    F = fopen(Path, "a");
    fprintf(F, "%s\n", Bearer);
    fclose(F);
    PropPut(&J->Props, "Authorization", Bearer);
    PropPut(&J->Props, "IsTestAccount", Fields == 3 && strcmp(Test, "0") ? "1" : "0");
    return 0;
}

/* Stores the letter as jobs/<id>.pdf under the lowest id not taken. */
static uint32_t Upload(Job* J)
{
    char Path[PATH_MAX], Name[64], Buffer[65536];
    const char* Pointer = PropGet(J->Props, "FilePtr");
    const char* Size = PropGet(J->Props, "FileSize");
    const char* Input = PropGet(J->Props, "InputFilename");
    FILE* In = NULL;
    if (Pointer ? !Size : !Input)
        return Fail(J, 2, "", "FilePtr with FileSize, or InputFilename, is needed");
    if (!Pointer && !(In = fopen(Input, "rb")))
        return Fail(J, 2, "", "InputFilename cannot be read");
    unsigned long Id = 0;
    int Fd = -1;
    while (Fd < 0)
    {
        snprintf(Name, sizeof Name, "jobs/%lu.pdf", ++Id);
        StubPath(Path, Name);
        Fd = open(Path, O_WRONLY | O_CREAT | O_EXCL, 0666);
        if (Fd < 0 && errno != EEXIST)
            return Fail(J, 4, "{\"type\":\"SystemException\",\"params\":[]}", "The letter cannot be stored");
    }
    FILE* Out = fdopen(Fd, "wb");
    if (Pointer)
        fwrite((const void*)(uintptr_t)strtoull(Pointer, NULL, 10), 1, strtoull(Size, NULL, 10), Out);
    else
    {
        size_t Read;
        while ((Read = fread(Buffer, 1, sizeof Buffer, In)) > 0)
            fwrite(Buffer, 1, Read, Out);
        fclose(In);
    }
    fclose(Out);
    snprintf(Name, sizeof Name, "%lu", Id);
    PropPut(&J->Props, "JobID", Name);
    return 0;
}

/* SetSettings and Remove, on the uploaded letter JobID. */
static uint32_t OnLetter(Job* J, const char* Operation)
{
    char Path[PATH_MAX], Name[64], Reply[128], Padded[300];
    char* End;
    const char* Id = Get(J, "JobID");
    unsigned long long Number = strtoull(Id, &End, 10);
    if (!*Id || *End)
        return Fail(J, 2, "", "JobID is needed");
    snprintf(Name, sizeof Name, "jobs/%llu.pdf", Number);
    StubPath(Path, Name);
    if (access(Path, F_OK))
    {
        snprintf(Reply, sizeof Reply, "{\"type\":\"NotFoundException\",\"params\":[\"%llu\"]}", Number);
        return Fail(J, 4, Reply, "Unknown job");
    }
    snprintf(Name, sizeof Name, "jobs/%llu.settings", Number);
    if (!strcmp(Operation, "Remove"))
    {
        unlink(Path);
        StubPath(Path, Name);
        unlink(Path);
        return 0;
    }
    StubPath(Path, Name);
    FILE* F = fopen(Path, "w");
    for (Prop* P = J->Props; P; P = P->Next)
    {
        snprintf(Padded, sizeof Padded, " %s ", P->Name);
        if (strncmp(P->Name, "Proxy", 5) && !strstr(NOT_SETTINGS, Padded))
            fprintf(F, "%s=%s\n", P->Name, P->Value);
    }
    fclose(F);
    return 0;
}

JOB_EXPORTS(AlvavexFairbrieftJobCreate, AlvavexFairbrieftJobFree, AlvavexFairbrieftJobSetProperty, AlvavexFairbrieftJobGetProperty)

/* At most MaxThreads jobs execute at once (no limit when it is 0 or less). */
uint32_t AlvavexFairbrieftSetMaxThreads(int32_t Threads)
{
    pthread_mutex_lock(&Lock);
    MaxThreads = Threads;
    pthread_cond_broadcast(&Done);
    pthread_mutex_unlock(&Lock);
    return 0;
}

uint32_t AlvavexFairbrieftJobExecute(void* JobHandle)
{
    Job* J = JobHandle;
    const char* Operation = Get(J, "Operation");
    char Code[16];
    uint32_t Result;
    pthread_mutex_lock(&Lock);
    while (MaxThreads > 0 && Running >= MaxThreads)
        pthread_cond_wait(&Done, &Lock);
    Running++;
    pthread_mutex_unlock(&Lock);

    Fail(J, 0, "", "");
    if (!strcmp(Operation, "Login"))
        Result = Login(J);
    else if (strcmp(Operation, "Upload") && strcmp(Operation, "SetSettings") && strcmp(Operation, "Remove"))
        Result = Fail(J, 2, "", "Unknown operation");
    else if (!KnownBearer(Get(J, "Authorization")))
        Result = Fail(J, 4, AUTHENTICATION, "Not authenticated");
    else if (!strcmp(Operation, "Upload"))
        Result = Upload(J);
    else
        Result = OnLetter(J, Operation);
    snprintf(Code, sizeof Code, "%u", Result);
    PropPut(&J->Props, "ErrorCode", Code);

    FILE* Trace = *Get(J, "TraceFilename") ? fopen(Get(J, "TraceFilename"), "a") : NULL;
    if (Trace)
    {
        fprintf(Trace, "Operation=%s BaseURL=%s ProxyType=%s ProxyHost=%s ProxyPort=%s ProxyUserName=%s JobID=%s ErrorCode=%u\n",
                Operation, Get(J, "BaseURL"), Get(J, "ProxyType"), Get(J, "ProxyHost"), Get(J, "ProxyPort"), Get(J, "ProxyUserName"), Get(J, "JobID"), Result);
        fclose(Trace);
    }

    pthread_mutex_lock(&Lock);
    Running--;
    pthread_cond_signal(&Done);
    pthread_mutex_unlock(&Lock);
    return Result;
}
