/*
 * Kinds of toast; Success is its only member.
 */
namespace Alvavex.UI
{
    public enum ToastType
    {
        Success
    }
}
