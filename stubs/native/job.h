/* Shared by the stand-ins in this folder for the Alvavex native libraries: a job is a list of named
   string properties, kept as UTF-8 inside and handed over the ABI as UTF-16 (LPWStr). */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct Prop { char* Name; char* Value; struct Prop* Next; } Prop;

/* Converts Bytes bytes of In between two encodings; the result ends in two zero bytes. */
static char* Convert(const char* To, const char* From, const void* In, size_t Bytes, size_t* OutBytes)
{
    size_t Left = Bytes * 2 + 4;
    char* Out = calloc(Left, 1);
    char* Next = Out;
    char* Source = (char*)In;
    iconv_t Cd = iconv_open(To, From);
    iconv(Cd, &Source, &Bytes, &Next, &Left);
    iconv_close(Cd);
    if (OutBytes)
        *OutBytes = Next - Out;
    return Out;
}

static size_t WideLength(const uint16_t* Text)
{
    size_t Length = 0;
    while (Text[Length])
        Length++;
    return Length;
}

static const char* PropGet(Prop* List, const char* Name)
{
    for (; List; List = List->Next)
        if (!strcmp(List->Name, Name))
            return List->Value;
    return NULL;
}

/* Replaces the value of Name, or appends Name at the end so the list keeps the order of setting. */
static void PropPut(Prop** List, const char* Name, const char* Value)
{
    for (; *List; List = &(*List)->Next)
        if (!strcmp((*List)->Name, Name))
        {
            free((*List)->Value);
            (*List)->Value = strdup(Value);
            return;
        }
    *List = calloc(1, sizeof(Prop));
    (*List)->Name = strdup(Name);
    (*List)->Value = strdup(Value);
}

static void PropFree(Prop* List)
{
    while (List)
    {
        Prop* Next = List->Next;
        free(List->Name);
        free(List->Value);
        free(List);
        List = Next;
    }
}

/* Size is the value's length in UTF-16 units. */
static uint32_t PropSetW(Prop** List, const uint16_t* Name, const uint16_t* Value, size_t Size)
{
    char* Name8 = Convert("UTF-8", "UTF-16LE", Name, WideLength(Name) * 2, NULL);
    char* Value8 = Convert("UTF-8", "UTF-16LE", Value, Size * 2, NULL);
    PropPut(List, Name8, Value8);
    free(Name8);
    free(Value8);
    return 0;
}

/* An unset property reads as "". A buffer of *MaxLength units too small for the value and its
   terminator answers 47 and gets the value's length in *MaxLength. */
static uint32_t PropGetW(Prop* List, const uint16_t* Name, uint16_t* Value, size_t* MaxLength)
{
    char* Name8 = Convert("UTF-8", "UTF-16LE", Name, WideLength(Name) * 2, NULL);
    const char* Found = PropGet(List, Name8);
    size_t Bytes;
    char* Wide = Convert("UTF-16LE", "UTF-8", Found ? Found : "", Found ? strlen(Found) : 0, &Bytes);
    uint32_t Result = 0;
    free(Name8);
    if (Bytes / 2 + 1 > *MaxLength)
    {
        *MaxLength = Bytes / 2;
        Result = 47;
    }
    else
        memcpy(Value, Wide, Bytes + 2);
    free(Wide);
    return Result;
}

/* The create, free, set and get exports each stand-in names for itself; its Job type holds the
   property list in Props. */
#define JOB_EXPORTS(Create, Free, SetProperty, GetProperty) \
uint32_t Create(void** JobHandle) \
{ \
    *JobHandle = calloc(1, sizeof(Job)); \
    return 0; \
} \
uint32_t Free(void** JobHandle) \
{ \
    PropFree(((Job*)*JobHandle)->Props); \
    free(*JobHandle); \
    *JobHandle = NULL; \
    return 0; \
} \
uint32_t SetProperty(void* JobHandle, const uint16_t* Name, const uint16_t* Value, size_t Size) \
{ \
    return PropSetW(&((Job*)JobHandle)->Props, Name, Value, Size); \
} \
uint32_t GetProperty(void* JobHandle, const uint16_t* Name, uint16_t* Value, size_t* MaxLength) \
{ \
    return PropGetW(((Job*)JobHandle)->Props, Name, Value, MaxLength); \
}
