/*
 * Property keys for a text toolbox; Unknown is first, so it is 0 and the default value.
 */
namespace Alvavex.Wrappers
{
    public enum TextToolboxProperty
    {
        Unknown,
        InputFilename,
        AddressRecognition,
        Output,
        TestRecipient,
        TestSender,
        TestRecipientSender,
        TraceFilename
    }
}
