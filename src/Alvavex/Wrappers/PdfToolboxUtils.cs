/*
 * Wraps single runs of the native PDF job for four tasks: checking a document against a mask,
 * turning violation records into a JSON array of rectangle shapes, converting a file to a target
 * PDF version, and deciding from version JSON whether PDF/A conversion is needed. IsCheckMaskValid
 * hands back the raw violation text. CheckMaskViolationToShapes parses brace-delimited violation
 * records. ProcessNonPDFAFile builds on ConvertPDF.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Alvavex.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Each method creates and disposes its own PdfModuleJob, so no job state is shared between
    /// calls.
    /// </summary>
    public static class PdfToolboxUtils
    {
        /// <summary>
        /// Runs an info-format job with the mask applied. The document counts as valid when the
        /// CheckMaskViolations property read after Execute is null, empty or whitespace. That raw
        /// text is returned through MaskViolations either way.
        /// </summary>
        public static bool IsCheckMaskValid(string LicCompany, string LicKey, string PDFPath, string Mask, string Password, out string MaskViolations)
        {
            using (var job = new PdfModuleJob())
            {
                job.SetProperty(AlvavexProperty.LicenseCompany, LicCompany);
                job.SetProperty(AlvavexProperty.LicenseKey, LicKey);
                job.SetProperty(AlvavexProperty.InputFilename, PDFPath);
                job.SetProperty(AlvavexProperty.OutputFormat, "FormatInfo");
                job.SetProperty(AlvavexProperty.GetPageInfo, "1");
                job.SetProperty(AlvavexProperty.FilterInfo, "DocInfoDir,RtfBookmarks,EmbeddedFilesInfo,FontsInfo,ImagesInfo");
                job.SetProperty(AlvavexProperty.EmbeddedFilesInfoFilter, "EmbeddedFiles;Epdf");
                job.SetProperty(AlvavexProperty.CheckMask, Mask);
                // The password property is set only for a non-blank password; otherwise the job
                // runs without it.
                if (!String.IsNullOrWhiteSpace(Password))
                {
                    job.SetProperty(AlvavexProperty.EncryptDocumentPassword, Password);
                }
                job.Execute();

                MaskViolations = job.GetProperty("CheckMaskViolations");
                return String.IsNullOrWhiteSpace(MaskViolations);
            }
        }

        /// <summary>
        /// Builds a JSON array text with one rectangle per {…} record and adds each record's id to
        /// the mandatory or forbidden set. With no records the result is "[]" and both sets stay
        /// empty.
        /// </summary>
        public static string CheckMaskViolationToShapes(string ViolatedRules, out HashSet<string> MandatoryRules, out HashSet<string> ForbiddenRules)
        {
            MandatoryRules = new HashSet<string>();
            ForbiddenRules = new HashSet<string>();

            string Shapes = "[";
            var matches = Regex.Matches(ViolatedRules, @"(?:{)(.*?)(?:})");
            foreach (Match match in matches)
            {
                var violation = match.Groups[1].Value.Split(';');
                // A record without exactly eight ';'-separated fields ends the loop. That record
                // and every later one are skipped, while shapes already built are still returned.
                if (violation.Length != 8)
                {
                    break;
                }

                var type = violation[1];
                var x = violation[2];
                var y = violation[3];
                var width = violation[4];
                var height = violation[5];
                var id = violation[6];
                // Page is 1 unless the last field splits on ':' into exactly two parts. The second
                // part is then taken as zero-based, so "p:2" becomes page 3, and a non-integer
                // there makes int.Parse throw.
                var pageSelection = "1";

                var pageInfo = violation[7].Split(':');
                if (pageInfo.Length == 2)
                {
                    pageSelection = (int.Parse(pageInfo[1]) + 1).ToString();
                }

                // Size is the absolute distance between two coordinate fields after every
                // character other than digits and '.' is dropped, so x "10mm" and width "35mm"
                // give 25. The unit comes only from x and defaults to mm.
                var actualWidth = Math.Abs(double.Parse(Regex.Replace(width, "[^0-9.]", ""), CultureInfo.InvariantCulture) - double.Parse(Regex.Replace(x, "[^0-9.]", ""), CultureInfo.InvariantCulture));
                var actualHeight = Math.Abs(double.Parse(Regex.Replace(height, "[^0-9.]", ""), CultureInfo.InvariantCulture) - double.Parse(Regex.Replace(y, "[^0-9.]", ""), CultureInfo.InvariantCulture));
                var unit = x.Contains("cm") ? "cm" : x.Contains("in") ? "in" : x.Contains("ft") ? "ft" : "mm";

                // Only type "mandatory" is drawn green; any other type is red and goes into the
                // forbidden set. Position keeps x and y as given, units included.
                Shapes += $@"{{
                              ""Type"":""Rectangle"",
                              ""Position"":""{x};{y}"",
                              ""Color"":""{(type == "mandatory" ? "green" : "red")}"",
                              ""Width"":""{actualWidth.ToString(CultureInfo.InvariantCulture)}{unit}"",
                              ""Height"":""{actualHeight.ToString(CultureInfo.InvariantCulture)}{unit}"",
                              ""BorderThickness"":""1pt"",
                              ""PageSelection"":""{pageSelection}""
                           }},";

                if (type == "mandatory")
                {
                    MandatoryRules.Add(id);
                }
                else
                {
                    ForbiddenRules.Add(id);
                }
            }

            // Each entry ends with a comma, so the last one is dropped to keep the array valid JSON.
            Shapes = Shapes.TrimEnd(',') + "]";

            return Shapes;
        }

        /// <summary>
        /// Converts with embedded files deleted, form fields flattened and PDF/A fallback enabled,
        /// then returns the engine's DocumentReplacedFonts text.
        /// </summary>
        public static string ConvertPDF(string InputFile, string OutputFile, string TargetVersion, string LicCompany, string LicKey)
        {
            using (var job = new PdfModuleJob())
            {
                job.SetProperty(AlvavexProperty.LicenseCompany, LicCompany);
                job.SetProperty(AlvavexProperty.LicenseKey, LicKey);
                job.SetProperty(AlvavexProperty.InputFilename, InputFile);
                job.SetProperty(AlvavexProperty.OutputFilename, OutputFile);
                job.SetProperty(AlvavexProperty.PdfVersion, TargetVersion);
                job.SetProperty(AlvavexProperty.DeleteEmbeddedFiles, "All");
                job.SetProperty(AlvavexProperty.PdfAFallback, "1");
                job.SetProperty(AlvavexProperty.RenderingEngine, "ALVAVEXRenderer");
                job.SetProperty(AlvavexProperty.AllowPdfPermissions, "1");
                job.SetProperty(AlvavexProperty.TiffResolution, "150");
                job.SetProperty(AlvavexProperty.FlattenFormfields, "1");

                job.Execute();
                return job.GetProperty(AlvavexProperty.DocumentReplacedFonts);
            }
        }

        /// <summary>
        /// Converts to PDF/A-3b at TempPath/Name and returns true only when the reported replaced
        /// fonts are non-blank and not exactly "{Helvetica;Arial}".
        /// </summary>
        public static bool ProcessNonPDFAFile(string EscapedInput, string LC, string LK, string TempPath, string Name)
        {
            var workingOutput = Path.Combine(TempPath, Name);
            var replacedFonts = ConvertPDF(EscapedInput, workingOutput, "PDF/A-3b", LC, LK);

            if (!string.IsNullOrWhiteSpace(replacedFonts) && replacedFonts != "{Helvetica;Arial}")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false as soon as any string entry in SpecialVersions starts with "PDF/A". If
        /// SpecialVersions is missing, is not an array, or has no such entry, the result is true.
        /// </summary>
        public static bool RequiresPDFA(string VersionInfo)
        {
            var versionJson = SimpleJSON.JSON.Parse(VersionInfo) as JSONObject;
            var specialVersions = versionJson["SpecialVersions"];
            if (specialVersions != null && specialVersions.IsArray )
            {
                foreach (JSONNode item in specialVersions.AsArray)
                {
                    if (item.IsString && item.Value.IndexOf("PDF/A") == 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
