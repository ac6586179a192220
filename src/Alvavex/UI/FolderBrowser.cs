using System.Windows.Forms;

namespace Alvavex.UI
{
    /// <summary>
    /// Folder picker over the WinForms FolderBrowserDialog. ResultPath holds the folder chosen by
    /// the last ShowDialog that returned true.
    /// </summary>
    public class FolderBrowser
    {
        public string ResultPath { get; private set; }

        public bool ShowDialog(IWin32Window Owner, bool ShowNewFolderButton)
        {
            using (FolderBrowserDialog Dialog = new FolderBrowserDialog { ShowNewFolderButton = ShowNewFolderButton })
            {
                if (Dialog.ShowDialog(Owner) != DialogResult.OK)
                {
                    return false;
                }
                ResultPath = Dialog.SelectedPath;
                return true;
            }
        }
    }
}
