/*
 * Four status levels; OK is first, so it is the default value.
 */
namespace FairbrieftClient.UI
{
    public enum SimpleStatus
    {
        OK,
        Information,
        Warning,
        Error
    }
}
