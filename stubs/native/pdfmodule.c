/* Stand-in for the Alvavex PDF module (AlvavexPdfModule64.dll). The real module works only with a
   valid licence, and none exists here (no key is made): every Execute is refused with 20008
   (ErrorType.License), whose text "License not valid" reads through AlvavexPdfModuleJobGetErrorUtf8.
   Properties read back as they were set. */
#include "job.h"
#include <stdio.h>

typedef struct { Prop* Props; const char* Error; } Job;

JOB_EXPORTS(AlvavexPdfModuleJobCreate, AlvavexPdfModuleJobFree, AlvavexPdfModuleJobSetPropertyW, AlvavexPdfModuleJobGetPropertyW)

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
