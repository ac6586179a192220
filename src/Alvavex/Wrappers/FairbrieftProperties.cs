namespace Alvavex.Wrappers
{
    /// <summary>
    /// The property names of a FairbrieftJob; each member's name is the name handed to the
    /// library.
    /// </summary>
    public enum FairbrieftProperties
    {
        Operation,
        Username,
        Password,
        Authorization,
        IsTestAccount,
        BaseURL,
        ProxyType,
        ProxyHost,
        ProxyPort,
        ProxyUserName,
        ProxyPassword,
        TraceFilename,
        InputFilename,
        FilePtr,
        FileSize,
        JobID,
        Color,
        Duplex,
        Envelope,
        Grammage,
        Certified,
        Priority,
        ReceiptNotification,
        DeliveryAttempts,
        PrintAt,
        Description,
        ErrorCode,
        ErrorMessage,
        LastServerReply
    }
}
