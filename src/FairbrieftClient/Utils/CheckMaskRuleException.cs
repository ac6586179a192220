/*
 * Exception subclass whose constructor only passes its message to the base.
 */
using System;

namespace FairbrieftClient.Utils {
    public class CheckMaskRuleException : Exception
    {
        public CheckMaskRuleException(String Message) : base(Message)
        {
        }
    }
}
