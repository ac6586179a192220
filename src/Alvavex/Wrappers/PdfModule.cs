/*
 * Wraps a native PDF job behind a small API. A PdfModule instance sets the license, input file and
 * optional password in its constructor, runs the job, and then reads result properties such as
 * page count, permissions and encryption details as strings. Compress, PlotShapesToFile and
 * RenderAsBitmapImage set further properties on that same job and run it again. The static helpers
 * each open their own short-lived PdfModuleJob, set license and input, run it with Execute or
 * ExecuteNoThrow, read one result and let the using block free the job. In-memory results come
 * back as a semicolon-separated MemoryOutput whose second and third fields give a native address
 * and byte count, which the code copies or streams into managed data.
 */
using SimpleJSON;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;

namespace Alvavex.Wrappers {
    /// <summary>
    /// Derives from PdfModuleJob, so each instance owns one native job handle, must be disposed
    /// like one, and all its instance methods act on that single job.
    /// </summary>
    public class PdfModule : PdfModuleJob
    {
        /// <summary>
        /// Empty license strings and an empty password are skipped, while the input filename is
        /// always set. With DoExecute false nothing runs here, and the getters below then read a
        /// job that has not run. Execute throws JobException on a non-zero status, so a wrong
        /// password or an unreadable file fails in the constructor.
        /// </summary>
        public PdfModule(string filename, string licenseCompany = "", string licenseKey = "", string password = "",  bool DoExecute = true)
        {
            if (!string.IsNullOrEmpty(licenseCompany))
            {
                SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
            }
            if (!string.IsNullOrEmpty(licenseKey))
            {
              SetProperty(AlvavexProperty.LicenseKey, licenseKey);
            }
            SetProperty(AlvavexProperty.InputFilename, filename);
            if (!string.IsNullOrEmpty(password))
            {
                SetProperty(AlvavexProperty.EncryptDocumentPassword, password);
            }
            if (DoExecute) {
                Execute();
            }
        }

        public int GetPageCount() {
            // int.Parse throws FormatException when the returned text isn't a whole number.
            return int.Parse(GetProperty(AlvavexProperty.PageCount));
        }

        // VersionInfo

        public string GetPdfVersionInfo()
        {
            return GetProperty(AlvavexProperty.PdfVersionInfo);
        }

        /// <summary>
        /// These Has/Is getters and the permission getters return the raw property text rather than
        /// a bool; callers compare the string themselves, or use GetPropertyAsBool when the value
        /// is numeric.
        /// </summary>
        public string HasJavascript()
        {
            return GetProperty(AlvavexProperty.HasJavascript);
        }

        public string HasXFA()
        {
            return GetProperty(AlvavexProperty.HasXFA);
        }

        public string IsEncrypted()
        {
            return GetProperty(AlvavexProperty.Encrypted);
        }

        //Pdf Permissions
        public string PdfPermissionAssemble()
        {
            return GetProperty(AlvavexProperty.PdfPermissionAssemble);
        }
        public string PdfPermissionContentAccess()
        {
            return GetProperty(AlvavexProperty.PdfPermissionContentAccess);
        }

        public string PdfPermissionCopy()
        {
            return GetProperty(AlvavexProperty.PdfPermissionCopy);
        }

        public string PdfPermissionFillFormFields()
        {
            return GetProperty(AlvavexProperty.PdfPermissionFillFormFields);
        }

        public string PdfPermissionModify()
        {
            return GetProperty(AlvavexProperty.PdfPermissionModify);
        }

        public string PdfPermissionModifyAnnotations()
        {
            return GetProperty(AlvavexProperty.PdfPermissionModifyAnnotations);
        }

        public string PdfPermissionPrint()
        {
            return GetProperty(AlvavexProperty.PdfPermissionPrint);
        }

        //Encryption

        public string PdfEncryptionAlgorithmReadable()
        {
            return GetProperty(AlvavexProperty.PdfEncryptionAlgorithmReadable);
        }
        public string PdfEncryptionAlgorithm()
        {
            return GetProperty(AlvavexProperty.PdfEncryptionAlgorithm);
        }

        //Formfields
        public string HasFormfields()
        {
            return GetProperty(AlvavexProperty.HasFormfields);
        }

        //Compress
        public void Compress()
        {
            // Turns compression on at quality "higher" and runs the job again on this instance's
            // handle; a non-zero status throws JobException.
            SetProperty(AlvavexProperty.Compress, "1");
            SetProperty(AlvavexProperty.CompressQuality, "higher");
            Execute();
        }

        //PlotShapesToFile
        public void PlotShapesToFile(string shapes, string file)
        {
            // The shapes string is passed through unchanged as the DrawShape property, and this
            // run writes its result to file.
            SetProperty(AlvavexProperty.DrawShape, shapes);
            SetProperty(AlvavexProperty.OutputFilename, file);
            Execute();
        }

        //RenderAsBitmapImage
        public unsafe System.Windows.Media.Imaging.BitmapSource RenderAsBitmapImage(int pagenumber, uint maxWidth = 0, uint maxHeight = 0)
        {
            // Asks for a BMP rendered into memory rather than to a file, so the result has to be
            // read back from MemoryOutput below.
            SetProperty(AlvavexProperty.Render, "1");
            SetProperty(AlvavexProperty.RenderOutputType, PdfModuleConstants.Memory);
            SetProperty(AlvavexProperty.ImageType, PdfModuleConstants.Bmp);
            // Builds ImageScaling from the non-zero limits: maxWidth 800 and maxHeight 600 give
            // "800px;600px", only maxHeight 600 gives "600px", and both zero leave ImageScaling
            // unset.
            var scaling = "";
            
            if (maxWidth != 0)
            {
                scaling += maxWidth.ToString() + "px";
            }
            if(maxHeight != 0)
            {
                if(!string.IsNullOrEmpty(scaling))
                {
                    scaling += ";";
                }
                scaling += maxHeight.ToString() + "px";
            }

            if(!string.IsNullOrEmpty(scaling))
                SetProperty(AlvavexProperty.ImageScaling, scaling);

            SetProperty(AlvavexProperty.RenderPageSelection, pagenumber.ToString());
            Execute();
            string output = GetProperty(AlvavexProperty.MemoryOutput);
            // MemoryOutput must split into exactly three fields; the second is parsed as the
            // native buffer address and the third as its byte count, and the first is not used.
            // Any other shape throws SystemException.
            string[] outputtab = output.Split(';');
            if (outputtab.Length == 3)
            {
                IntPtr ptr = (IntPtr)long.Parse(outputtab[1]);
                int size = int.Parse(outputtab[2]);

                 // The stream reads straight from the native buffer without copying it into
                 // managed memory first.
                 void* pToData = ptr.ToPointer();

                 using (UnmanagedMemoryStream stream = new UnmanagedMemoryStream((byte*)pToData, size))
                 {
                     var img = new System.Windows.Media.Imaging.BitmapImage();
                     img.BeginInit();
                     // OnLoad makes EndInit decode the whole stream at once, so the image stays
                     // valid after the using block closes the stream over native memory. Freeze
                     // then makes it read-only and usable from other threads.
                     img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                     img.StreamSource = stream;
                     img.EndInit();
                     img.Freeze();
                     return img;
                 }
            }
            else
            {
              throw new SystemException("no correct result of pdfModule");
            }
        }

        /// <summary>
        /// Runs a job without a password and returns true only when the status is exactly
        /// PasswordNotAccepted; success or any other error, such as a missing file, yields false.
        /// </summary>
        public static bool TestFileEncrypted(string filename, string licenseCompany, string licenseKey)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                return module.ExecuteNoThrow() == (uint)ErrorType.PasswordNotAccepted;
            }
        }

        /// <summary>
        /// Returns true only on status 0, so any failure, not just a wrong password, reports false.
        /// </summary>
        public static bool TestFilePassword(string filename, string Password, string licenseCompany, string licenseKey)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                module.SetProperty(AlvavexProperty.EncryptDocumentPassword, Password);
                return module.ExecuteNoThrow() == 0;
            }
        }

        /// <summary>
        /// The execution status is ignored; the answer comes only from
        /// PdfEncryptionOwnerAuthorized, where a non-zero number means true and a non-numeric value
        /// falls back to false.
        /// </summary>
        public static bool TestFileOwnerPassword(string filename, string Password, string licenseCompany, string licenseKey)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                module.SetProperty(AlvavexProperty.EncryptOwnerPassword, Password);
                module.ExecuteNoThrow();
                return module.GetPropertyAsBool(AlvavexProperty.PdfEncryptionOwnerAuthorized, false);
            }
        }

        /// <summary>
        /// Sub-properties are set as "TextExtraction.&lt;name&gt;" keys, and the FormattingOptions
        /// JSON requests hOCR as the only output format. Execute errors are not thrown here, so a
        /// failed run shows up only through what the TextOutput.Hocr read returns or throws.
        /// </summary>
        public static string GetHOCR(string filename, string pageSelection, string licenseCompany, string licenseKey)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                module.SetProperty(AlvavexProperty.FillTextOutput, "1");
                module.SetProperty(AlvavexProperty.TextExtraction, "1");
                module.SetSubProperty(AlvavexProperty.TextExtraction, AlvavexProperty.IncludeFontInfo, "1");
                module.SetSubProperty(AlvavexProperty.TextExtraction, AlvavexProperty.PageSelection, pageSelection);
                module.SetSubProperty(AlvavexProperty.TextExtraction, AlvavexProperty.FormattingOptions, "{\"OutputFormats\":[\"hocr\"]}");

                module.ExecuteNoThrow();
                return module.GetSubProperty(AlvavexProperty.TextOutput, AlvavexProperty.Hocr);
            }
        }

        /// <summary>
        /// Same flow as GetHOCR, but the regions text is passed through unchanged, RegionThreshold
        /// is 100, and JSON is the only output format; the result is read from TextOutput.Json.
        /// </summary>
        public static string GetJSON(string filename, string regions, string licenseCompany, string licenseKey)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                module.SetProperty(AlvavexProperty.FillTextOutput, "1");
                module.SetProperty(AlvavexProperty.TextExtraction, "1");
                module.SetSubProperty(AlvavexProperty.TextExtraction, AlvavexProperty.Regions, regions);
                module.SetSubProperty(AlvavexProperty.TextExtraction, AlvavexProperty.RegionThreshold, "100");
                module.SetSubProperty(AlvavexProperty.TextExtraction, AlvavexProperty.FormattingOptions, "{\"OutputFormats\":[\"json\"]}");

                module.ExecuteNoThrow();
                return module.GetSubProperty(AlvavexProperty.TextOutput, AlvavexProperty.Json);
            }
        }

        /// <summary>
        /// Method runs MergePdfAConform and JoinHistory in this order
        /// PartialDocumentAlignment sets the InsertEmptyPageAtJoinHistoryIfUneven Parameter
        /// </summary>
        public static byte[] MergeInMemory(string[] filenames, string licenseCompany, string licenseKey, bool PartialDocumentAlignment)
        {
            // Joins the names with ";" into the single list string that the other overload sets as
            // InputFilename; EscapeInputFilename escapes that separator inside an individual name.
            return MergeInMemory(string.Join(";", filenames), licenseCompany, licenseKey, PartialDocumentAlignment);
        }

        /// <summary>
        /// Method runs MergePdfAConform and JoinHistory in this order
        /// PartialDocumentAlignment sets the InsertEmptyPageAtJoinHistoryIfUneven Parameter
        /// </summary>
        public static byte[] MergeInMemory(string filenames, string licenseCompany, string licenseKey, bool PartialDocumentAlignment)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filenames);
                module.SetProperty(AlvavexProperty.MergePdfAConform, "1");

                // InsertEmptyPageOmitLast is always set together with the uneven-page option in
                // this file's helpers.
                if (PartialDocumentAlignment)
                {
                  module.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                  module.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                }
                module.SetProperty(AlvavexProperty.JoinHistory, "1");
                module.SetProperty(AlvavexProperty.OutputInMemory, "1");
                module.Execute();
                string output = module.GetProperty(AlvavexProperty.MemoryOutput);
                string[] outputtab = output.Split(';');
                // Example: if the third field is 2048, a 2048-byte array is copied from the
                // address in the second field. The copy happens before Dispose frees the job, and
                // the explicit Dispose sets the disposed flag, so the using block's own Dispose
                // returns at once.
                if (outputtab.Length == 3)
                {
                    byte[] resultArray = new byte[int.Parse(outputtab[2])];
                    Marshal.Copy(new IntPtr(long.Parse(outputtab[1])), resultArray, 0, resultArray.Length);
                    module.Dispose();
                    return resultArray;
                }
            }
            // Reached only when MemoryOutput lacks three fields, so callers get an empty array
            // instead of an exception; a failed Execute still throws.
            return new byte[0];
        }

        /// <summary>
        /// MergePdfAConform and InsertEmptyPageAtJoinHistoryIfUneven are not set
        /// </summary>
        public static bool WasMergedUneven(string filename, string licenseCompany, string licenseKey)
        {
            // Runs with only the license and input set. Execute throws on failure, and only the
            // exact text "1" counts as uneven.
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);

                module.Execute();
                return module.GetProperty(AlvavexProperty.WasMergedUneven) == "1";
            }
        }

        /// <summary>
        /// MergePdfAConform is not set, but InsertEmptyPageAtJoinHistoryIfUneven
        /// </summary>
        public static byte[] InsertEmptyPageAtJoinHistoryIfUnevenInMemory(string filename, string licenseCompany, string licenseKey)
        {
            // Works like MergeInMemory with PartialDocumentAlignment, but without MergePdfAConform
            // or JoinHistory. Here the native result is copied, and the using block alone frees
            // the job.
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                module.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                module.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");

                module.SetProperty(AlvavexProperty.OutputInMemory, "1");
                module.Execute();
                string output = module.GetProperty(AlvavexProperty.MemoryOutput);
                string[] outputtab = output.Split(';');
                if (outputtab.Length == 3)
                {
                    byte[] resultArray = new byte[int.Parse(outputtab[2])];
                    Marshal.Copy(new IntPtr(long.Parse(outputtab[1])), resultArray, 0, resultArray.Length);
                    return resultArray;
                }
            }

            return new byte[0];
        }

        /// <summary>
        /// Opens the file with the user password, then removes encryption and grants permissions in
        /// the same run that merges with MergePdfAConform and JoinHistory. The memory result is
        /// read as in MergeInMemory.
        /// </summary>
        public static byte[] DecryptToMemory(string filename, string Password, string licenseCompany, string licenseKey, bool PartialDocumentAlignment)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, licenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, licenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, filename);
                module.SetProperty(AlvavexProperty.EncryptDocumentPassword, Password);
                module.SetProperty(AlvavexProperty.MergePdfAConform, "1");

                if (PartialDocumentAlignment)
                {
                  module.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                  module.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                }

                module.SetProperty(AlvavexProperty.JoinHistory, "1");
                module.SetProperty(AlvavexProperty.GrantPdfPermissions, "1");
                module.SetProperty(AlvavexProperty.RemoveEncryption, "1");
                module.SetProperty(AlvavexProperty.OutputInMemory, "1");
                module.Execute();
                string output = module.GetProperty(AlvavexProperty.MemoryOutput);
                string[] outputtab = output.Split(';');
                if (outputtab.Length == 3)
                {
                    byte[] resultArray = new byte[int.Parse(outputtab[2])];
                    Marshal.Copy(new IntPtr(long.Parse(outputtab[1])), resultArray, 0, resultArray.Length);
                    module.Dispose();
                    return resultArray;
                }
            }
            return new byte[0];
        }

        /// <summary>
        /// Sets the Crash property on a fresh job without license properties and discards the
        /// status of running it.
        /// </summary>
        public static void Crash()
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.Crash, "1");
                module.ExecuteNoThrow();
            }
        }

        /// <summary>
        /// Uses the same options as DecryptToMemory, but the result goes to OutputFile instead of
        /// memory. Nothing is returned, and a failing run throws from Execute.
        /// </summary>
        public static void DecryptToFile(string InputFile, string OutputFile, string Password, string LicenseCompany, string LicenseKey, bool PartialDocumentAlignment)
        {
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, LicenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, LicenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, InputFile);
                module.SetProperty(AlvavexProperty.OutputFilename, OutputFile);
                module.SetProperty(AlvavexProperty.EncryptDocumentPassword, Password);
                module.SetProperty(AlvavexProperty.MergePdfAConform, "1");

                if (PartialDocumentAlignment)
                {
                    module.SetProperty(AlvavexProperty.InsertEmptyPageAtJoinHistoryIfUneven, "1");
                    module.SetProperty(AlvavexProperty.InsertEmptyPageOmitLast, "1");
                }

                module.SetProperty(AlvavexProperty.JoinHistory, "1");
                module.SetProperty(AlvavexProperty.GrantPdfPermissions, "1");
                module.SetProperty(AlvavexProperty.RemoveEncryption, "1");
                module.Execute();
            }
        }

        /// <summary>
        /// returns a JSON string with all Information about the PDFModule PdfVersionInfo Parameter
        /// </summary>
        /// <param name="InputFile"></param>
        /// <param name="LicenseCompany"></param>
        /// <param name="LicenseKey"></param>
        /// <returns></returns>
        public static string GetVersionInfo(string InputFile, string LicenseCompany, string LicenseKey)
        {
            // The returned text is the JSON that RequiresPDFA parses; Execute throws on a non-zero
            // status before anything is read.
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, LicenseCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, LicenseKey);

                module.SetProperty(AlvavexProperty.InputFilename, InputFile);
                module.Execute();
                return module.GetProperty(AlvavexProperty.PdfVersionInfo);
            }
        }

        /// <summary>
        /// Backslashes are doubled before semicolons are escaped; the reverse order would also
        /// double the backslash added for each semicolon. Example: "a;b\c" becomes "a\;b\\c".
        /// </summary>
        public static string EscapeInputFilename(string input)
        {
            return input.Replace("\\", @"\\").Replace(";", @"\;");
        }

        /// <summary>
        /// Converts the document to PDF/A-3b and deletes all embedded files.
        /// Returns true if the only replaced font is Helvetica, replaced by Arial.
        /// </summary>
        public static bool ProcessNonPDFAFile(string EscapedInput, string LicCompany, string LicKey, string TempPath, string Name)
        {
            // The converted file is written to TempPath joined with Name, and EscapedInput is set
            // as InputFilename exactly as given.
            var outputFile = System.IO.Path.Combine(TempPath, Name);
            string replacedFonts = null;
            using (PdfModuleJob module = new PdfModuleJob())
            {
                module.SetProperty(AlvavexProperty.LicenseCompany, LicCompany);
                module.SetProperty(AlvavexProperty.LicenseKey, LicKey);

                module.SetProperty(AlvavexProperty.InputFilename, EscapedInput);
                module.SetProperty(AlvavexProperty.OutputFilename, outputFile);
                module.SetProperty(AlvavexProperty.Convert, "PDF/A-3b");
                module.SetProperty(AlvavexProperty.EmbeddedFilesDelete, "[{\"DeleteAll\": true}]");
                module.Execute();
                // DocumentReplacedFonts is read inside the using block because any property access
                // after disposal throws JobException.
                replacedFonts = module.GetProperty(AlvavexProperty.DocumentReplacedFonts);
            }

            if (!string.IsNullOrWhiteSpace(replacedFonts))
            {
                JSONNode node = JSONNode.Parse(replacedFonts);
                // Only an array of exactly one object whose "Helvetica" entry has the value
                // "Arial" passes. [{"Helvetica":"Arial"}] returns true, while an extra replacement
                // object or a different target font returns false. An empty or whitespace result
                // skips parsing and returns false.
                if (
                    node.IsArray &&
                    node.AsArray.Count > 0 &&
                    node.AsArray.Count == 1 && node.AsArray[0].IsObject &&
                    node.AsArray[0].AsObject["Helvetica"] != null &&
                    node.AsArray[0].AsObject["Helvetica"].Value == "Arial")
                {
                    return true;
                }
            }

            return false;
        }

        public static bool RequiresPDFA(string VersionInfo)
        {
            // Reads the "SpecialVersions" array from the version JSON; any string entry that
            // starts with "PDF/A" returns false. Example: ["PDF/A-2b"] gives false, while
            // ["PDF/X-4"] or no array at all gives true.
            JSONNode specialVersions = (JSON.Parse(VersionInfo) as JSONObject)["SpecialVersions"];
            if (specialVersions != null && specialVersions.IsArray)
            {
                foreach (JSONNode version in specialVersions.AsArray)
                {
                    if (version.IsString && version.Value.IndexOf("PDF/A") == 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Both getters decrypt their stored string on every call; nothing is cached.
    /// </summary>
    public static class PdfLicenseUtils
    {
        public static string GetLicenseCompany()
        {
            return Unprotect(ProtectedLicenseCompany);
        }

        public static string GetLicenseKey()
        {
            return Unprotect(ProtectedLicenseKey);
        }

        private static string Unprotect(string EncryptedText)
        {
            // The decoded bytes are laid out as 32 bytes of salt, 32 bytes of IV, then ciphertext;
            // a 96-byte decoded value leaves one 32-byte cipher block. A 32-byte IV fits the
            // 256-bit Rijndael block size set below, which the 128-bit AES block could not take.
            var bytes = Convert.FromBase64String(EncryptedText);
            var salt = bytes.Take(32).ToArray();
            var iv = bytes.Skip(32).Take(32).ToArray();
            var data = bytes.Skip(64).Take(bytes.Length - 64).ToArray();

            // Rfc2898DeriveBytes applies PBKDF2 over the passphrase and salt with 1000 iterations;
            // taking 32 bytes gives a 256-bit key.
            using (var passwordDeriveBytes = new Rfc2898DeriveBytes("PdfModule", salt, 1000))
            {
                var key = passwordDeriveBytes.GetBytes(32);

                using (var rijndael = new RijndaelManaged())
                {
                    rijndael.BlockSize = 256;
                    rijndael.Mode = CipherMode.CBC;
                    rijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                    using (ICryptoTransform decryptor = rijndael.CreateDecryptor(key, iv))
                    {
                        using (MemoryStream msDecrypt = new MemoryStream(data))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the ciphertext length, which the
                                // plaintext never exceeds once PKCS7 padding is removed; only
                                // decyptedCount bytes are decoded as UTF-8.
                                byte[] decryptedData = new byte[data.Length];
                                int decyptedCount = csDecrypt.Read(decryptedData, 0, decryptedData.Length);

                                msDecrypt.Close();
                                csDecrypt.Close();
                                return Encoding.UTF8.GetString(decryptedData, 0, decyptedCount);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each value must be Base64 text in the salt, IV, ciphertext layout that Unprotect
        /// expects.
        /// </summary>
        private static string ProtectedLicenseCompany = "PROTECTED_LICENSE_COMPANY_PLACEHOLDER";
        private static string ProtectedLicenseKey = "PROTECTED_LICENSE_KEY_PLACEHOLDER";
    }

    /// <summary>
    /// Plain static string fields rather than const; RenderAsBitmapImage uses Memory and Bmp from
    /// here as property values.
    /// </summary>
    public class PdfModuleConstants
    {
        public static string PdfVersion1_4 = "1.4";
        public static string PdfVersion1_5 = "1.5";
        public static string PdfVersion1_6 = "1.6";
        public static string PdfVersion1_7 = "1.7";
        public static string JpegQuality = "JpegQuality";
        public static string Jpeg2000Quality = "Jpeg2000Quality";
        public static string Jpeg2000QualityForeground = "Jpeg2000QualityForeground";
        public static string Jpeg2000QualityBackground = "Jpeg2000QualityBackground";
        public static string MRCWriteLayers = "MRCWriteLayers";
        public static string InvertMask = "InvertMask";
        public static string ProcessingProfilePath = "ProcessingProfilePath";
        public static string MRCIterativeJpeg2000 = "MRCIterativeJpeg2000";
        public static string MRCFlipReversed = "MRCFlipReversed";
        public static string EncodingMethodColor = "TargetColorImages";
        public static string EncodingMethodGray = "TargetGrayImages";
        public static string EncodingMethodMonochrome = "TargetMonochromeImages";
        public static string ValueTrue = "true";
        public static string ValueFalse = "false";
        public static string Bmp = "Bmp";
        public static string Memory = "Memory";
    }
}
