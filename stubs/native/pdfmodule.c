/* Stand-in for the Alvavex PDF module (AlvavexPdfModule64.dll). The real module works only with a
   valid licence, and none exists here (no key is made): every Execute is refused with 20008
   (ErrorType.License), whose text "License not valid" reads through AlvavexPdfModuleJobGetErrorUtf8.
   Properties read back as they were set. */
#include "job.h"
#include <stdio.h>

typedef struct { Prop* Props; const char* Error; } Job;

uint32_t AlvavexPdfModuleJobCreate(void** JobHandle)
{
    *JobHandle = calloc(1, sizeof(Job));
    return 0;
}

uint32_t AlvavexPdfModuleJobFree(void** JobHandle)
{
    PropFree(((Job*)*JobHandle)->Props);
    free(*JobHandle);
    *JobHandle = NULL;
    return 0;
}

uint32_t AlvavexPdfModuleJobSetPropertyW(void* JobHandle, const uint16_t* Name, const uint16_t* Value, size_t Size)
{
    return PropSetW(&((Job*)JobHandle)->Props, Name, Value, Size);
}

uint32_t AlvavexPdfModuleJobGetPropertyW(void* JobHandle, const uint16_t* Name, uint16_t* Value, size_t* MaxLength)
{
    return PropGetW(((Job*)JobHandle)->Props, Name, Value, MaxLength);
}

uint32_t AlvavexPdfModuleJobExecute(void* JobHandle)
{
    ((Job*)JobHandle)->Error = "License not valid";
    return 20008;
}

/* Writes the error of the last Execute ("" before any) as UTF-8, cut to MaxLength bytes. */
uint32_t AlvavexPdfModuleJobGetErrorUtf8(void* JobHandle, char* Value, size_t MaxLength)
{
    const char* Error = ((Job*)JobHandle)->Error;
    snprintf(Value, MaxLength, "%s", Error ? Error : "");
    return 0;
}
