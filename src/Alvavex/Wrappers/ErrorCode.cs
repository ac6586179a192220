/*
 * Result codes with explicit values, from 0 for OK through 5 for CheckMask.
 */
namespace Alvavex.Wrappers
{
    public enum ErrorCode
    {
        OK=0,
        Unknown=1,
        Parameter=2,
        CURL=3,
        Server=4,
        CheckMask=5
    }
}
