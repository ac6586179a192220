using Alvavex.Wrappers;
using FairbrieftClient.Utils;
using System;

namespace FairbrieftClient.UI
{
    /// <summary>
    /// A PDF appended at the end of a letter. Document is the file that is merged: the original,
    /// or its PDF/A conversion in a temp folder when the original is not PDF/A. Error is set when
    /// the file could not be read or converted.
    /// </summary>
    public class AttachmentDocument
    {
        private readonly bool Duplex;

        public AttachmentDocument(string Original, bool Duplex)
        {
            this.Original = Original;
            this.Duplex = Duplex;
            Document = Original;
            try
            {
                string EscapedInput = PdfModule.EscapeInputFilename(Original);
                if (PdfModule.RequiresPDFA(PdfModule.GetVersionInfo(EscapedInput, SettingsManager.LicenseCompany, SettingsManager.LicenseKey)))
                {
                    string OutputDir = FileUtils.GetFairbrieftTempFolder();
                    FontsReplaced = PdfModule.ProcessNonPDFAFile(EscapedInput, SettingsManager.LicenseCompany, SettingsManager.LicenseKey, OutputDir, Name);
                    Document = System.IO.Path.Combine(OutputDir, Name);
                }
            }
            catch (Exception e)
            {
                QuickLogger.LogError($"Cannot process attachment \"{Original}\": {e}");
                Error = true;
            }
        }

        public string Original { get; }
        public string Document { get; }
        public bool FontsReplaced { get; }
        public bool Error { get; }

        public string Name => System.IO.Path.GetFileName(Original);

        public string ToolTip => FontsReplaced ? Original + Environment.NewLine + Localization.Manager.Instance.GetLocalizedString("JobGridAttachmentFontReplacement") : Original;

        /// <summary>
        /// Counted as the letter counts its own file: for duplex a blank page evens out an uneven
        /// count.
        /// </summary>
        public long GetPageCount()
        {
            using (PdfModule Module = new PdfModule(PdfModule.EscapeInputFilename(Document), SettingsManager.LicenseCompany, SettingsManager.LicenseKey, "", false))
            {
                if (Duplex)
                {
                    Module.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                    Module.SetProperty(AlvavexProperty.JoinHistory, "1");
                }
                Module.Execute();
                return Module.GetPageCount();
            }
        }
    }
}
