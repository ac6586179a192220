namespace Alvavex.Wrappers
{
    /// <summary>
    /// Keys and exception types of the server's error reply (LastServerReply), e.g.
    /// {"type":"CheckMaskViolationException","params":[...]}.
    /// </summary>
    public static class FairbrieftServerExceptions
    {
        public const string Type = "type";
        public const string Params = "params";
        public const string CheckMaskViolationException = "CheckMaskViolationException";
    }
}
