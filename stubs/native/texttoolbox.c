/* Stand-in for the Alvavex text toolbox (AlvavexTextToolbox64.dll).
   TestRecipientSender = "1": TestSender and TestRecipient each count as an address when they hold at
   least two non-empty lines (split on a line break or on the two characters "\n"); the answers go to
   TestSender.Output and TestRecipient.Output as "1" or "0".
   AddressRecognition = "1" (on InputFilename): no recognition engine is at hand, so it finds no
   address and leaves AddressRecognition.Output empty. A missing input or operation answers 2. */
#include "job.h"
#include <ctype.h>

typedef struct { Prop* Props; } Job;

static int IsAddress(const char* Text)
{
    int Lines = 0, Filled = 0;
    for (;; Text++)
    {
        if (!*Text || *Text == '\n' || *Text == '\r' || (*Text == '\\' && Text[1] == 'n'))
        {
            Lines += Filled;
            Filled = 0;
            if (!*Text)
                return Lines >= 2;
            if (*Text == '\\')
                Text++;
        }
        else if (!isspace((unsigned char)*Text))
            Filled = 1;
    }
}

JOB_EXPORTS(AlvavexTextToolboxJobCreate, AlvavexTextToolboxJobFree, AlvavexTextToolboxJobSetProperty, AlvavexTextToolboxJobGetProperty)

uint32_t AlvavexTextToolboxJobExecute(void* JobHandle)
{
    Job* J = JobHandle;
    const char* Test = PropGet(J->Props, "TestRecipientSender");
    const char* Recognition = PropGet(J->Props, "AddressRecognition");
    const char* Sender = PropGet(J->Props, "TestSender");
    const char* Recipient = PropGet(J->Props, "TestRecipient");
    if (Test && !strcmp(Test, "1") && Sender && Recipient)
    {
        PropPut(&J->Props, "TestSender.Output", IsAddress(Sender) ? "1" : "0");
        PropPut(&J->Props, "TestRecipient.Output", IsAddress(Recipient) ? "1" : "0");
        return 0;
    }
    if (Recognition && !strcmp(Recognition, "1") && PropGet(J->Props, "InputFilename"))
        return 0;
    return 2;
}
