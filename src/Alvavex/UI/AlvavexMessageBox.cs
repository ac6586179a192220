/*
 * Declares enums that pick a button count and an icon kind.
 */
using System.Windows.Controls;

namespace Alvavex.UI
{
    public enum AlvavexMessageBoxButtons
    {
        OneButton,
        TwoButtons,
        /// <summary>
        /// OK and YesNo reuse earlier values, so each alias equals its counterpart.
        /// </summary>
        OK = OneButton,
        YesNo = TwoButtons
    }

    public enum AlvavexMessageBoxIcon
    {
        Error,
        Warning,
        Information
    }
}
