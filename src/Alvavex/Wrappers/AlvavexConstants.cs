/*
 * Win32 message constants used by the wrappers; WM_COPYDATA hands data between windows.
 */
namespace Alvavex.Wrappers
{
    public static class AlvavexConstants
    {
        public const int WM_COPYDATA = 0x004A;
    }
}
