/* Stand-in for kernel32.dll on Linux: the three calls the wrappers make (LoadLibrary = dlopen,
   GetProcAddress = dlsym, FreeLibrary = dlclose). Mono routes the client's kernel32.dll imports here
   through the dllmap in FairbrieftClient.exe.config. Strings come as UTF-8 (CharSet.Auto and
   CharSet.Ansi both marshal as char* under Mono on Linux). A bare file name is looked up in this
   library's own folder first, as Windows looks beside the program first. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>

void* LoadLibrary(const char* Name)
{
    Dl_info Info;
    char Path[PATH_MAX];
    if (!strchr(Name, '/') && dladdr((void*)LoadLibrary, &Info) && Info.dli_fname && strrchr(Info.dli_fname, '/'))
    {
        snprintf(Path, sizeof Path, "%.*s/%s", (int)(strrchr(Info.dli_fname, '/') - Info.dli_fname), Info.dli_fname, Name);
        void* Handle = dlopen(Path, RTLD_NOW);
        if (Handle)
            return Handle;
    }
    return dlopen(Name, RTLD_NOW);
}

void* GetProcAddress(void* Module, const char* Name)
{
    return dlsym(Module, Name);
}

int FreeLibrary(void* Module)
{
    return dlclose(Module) == 0;
}
