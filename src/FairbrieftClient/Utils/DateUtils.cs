/*
 * Tells whether a date lies under two whole days ahead, past dates included.
 */
using System;

namespace FairbrieftClient.Utils
{
    public static class DateUtils
    {
        public static bool IsDayClose(DateTime Date)
        {
            var t = Date.ToUniversalTime() - DateTime.UtcNow;
            return (t.Days < 2);
        }
    }
}
