/*
 * Decides which news versions count as old and builds the page set for the current version in
 * display order.
 */
using System;

using System.Windows.Controls;

namespace FairbrieftClient.UI.News
{
    public static class Version
    {
        /// <summary>
        /// NEVER is never old and ALWAYS always is. Any other value is old only when its enum
        /// number is below Current, so Current itself is not old.
        /// </summary>
        public static bool IsOld(NewsVersions Ver) => Ver != NewsVersions.NEVER && ((int)Ver < (int)Current || Ver == NewsVersions.ALWAYS);

        public static NewsVersions Current { get; } = NewsVersions.VER_3_11_0;

        /// <summary>
        /// Creates new page controls on every call.
        /// </summary>
        public static System.Collections.ObjectModel.Collection<UserControl> GetCurrentVersionPages()
        {
            var Pages = new System.Collections.ObjectModel.Collection<UserControl>
            {
                new Panel1(),
                new Panel2(),
                new Panel3(),
                new Panel4()
            };
            return Pages;
        }
    }
}
