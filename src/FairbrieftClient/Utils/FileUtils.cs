/*
 * Schedules a file or folder for deletion by writing a cmd.exe command under the current user's
 * RunOnce registry key, which Windows runs once at that user's next logon, and creates a separate
 * temporary folder on each call. Both deletion methods do nothing for a missing path, and log
 * rather than rethrow any registry error.
 */
using System;
using System.IO;

namespace FairbrieftClient.Utils
{
    public static class FileUtils
    {
        private static readonly string RunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce\";

        public static void DeleteFileOnRestart(string TmpFile)
        {
            if (File.Exists(TmpFile))
            {
                try
                {
                    // We will plannify physical file deletion at next boot
                    // Will delete file itself
                    Guid g = Guid.NewGuid();
                    // Creates the key if it is missing, so the writable OpenSubKey below does not
                    // return null; this handle is disposed at once.
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RunOnceKey).Dispose();

                    // A fresh GUID as the value name keeps each scheduled deletion separate; the
                    // quoted path survives spaces, /F forces read-only files and /Q skips prompts.
                    using (var Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunOnceKey, true))
                        Key.SetValue(g.ToString(), @"cmd.exe /C ""del /F /Q """ + TmpFile + @"""""", Microsoft.Win32.RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    FairbrieftClient.UI.QuickLogger.LogError(ex.ToString());
                }
            }
        }

        public static void DeleteFolderOnRestart(string TmpFolder)
        {
            if (Directory.Exists(TmpFolder))
            {
                try
                {
                    // We will plannify physical folder deletion at next boot
                    // Will delete folder itself + all documents in it
                    Guid g = Guid.NewGuid();
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RunOnceKey).Dispose();

                    // rmdir /S removes the folder with everything inside it.
                    using (var Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunOnceKey, true))
                        Key.SetValue(g.ToString(), @"cmd.exe /C ""rmdir /S /Q """ + TmpFolder + @"""""", Microsoft.Win32.RegistryValueKind.String);
                }
                catch (Exception ex)
                {
                    FairbrieftClient.UI.QuickLogger.LogError(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Creates and returns a new temporary folder for the app
        /// </summary>
        /// <returns></returns>
        public static string GetFairbrieftTempFolder()
        {
            // A new GUID gives each call its own subfolder; CreateDirectory also creates the
            // parent folder if it is missing.
            string ret = Path.Combine(Path.GetTempPath(), "ALVAVEX fairBrieft", Guid.NewGuid().ToString());
            Directory.CreateDirectory(ret);
            return ret;
        }
    }
}
