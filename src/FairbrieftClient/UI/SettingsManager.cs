/*
 * Owns the single shared Settings instance, which the static Instance creates once. The private
 * constructor builds the paths and loads a per-user settings file from the application-data
 * folder, optionally combined with a template file in the Windows printer-driver spool directory.
 * Save writes Settings.ToString to the user file. Reload saves before loading, so current values
 * are written first and then read back with template locks applied again. License values are
 * unprotected on first read and cached.
 */
using System;
using System.IO;

namespace FairbrieftClient.UI {
    class SettingsManager {
        private static string InternalProtectedLicenseCompany = "PROTECTED_LICENSE_COMPANY_PLACEHOLDER";
        private static string InternalProtectedLicenseKey = "PROTECTED_LICENSE_KEY_PLACEHOLDER";
        private static string RTProtectedLicenseCompany = "";
        private static string RTProtectedLicenseKey = "";

        private readonly string SettingsFile = "fairBrieftClient.settings";
        private readonly string BaseTracesFile = "fairBrieftClient";
        public string Bearer;
        public AppMode Mode;
        public readonly string SettingsPath;
        public readonly string SettingsFullPath;
        public readonly string TemplateSettingsFullPath;
        public readonly string TracesFullPath;

        internal static void LicenseDumpUtil(string Company, string Key) {
        }

        /// <summary>
        /// GlobalUnprotect runs on the first read and the result is cached. An empty result is not
        /// cached, so it is tried again on the next read.
        /// </summary>
        public static string LicenseCompany {
            get {
                if (string.IsNullOrEmpty(RTProtectedLicenseCompany)) {
                    RTProtectedLicenseCompany = InternalProtectedLicenseCompany.GlobalUnprotect();
                }
                return RTProtectedLicenseCompany;
            }
        }

        /// <summary>
        /// Same caching rule as LicenseCompany.
        /// </summary>
        public static string LicenseKey {
            get {
                if (string.IsNullOrEmpty(RTProtectedLicenseKey)) {
                    RTProtectedLicenseKey = InternalProtectedLicenseKey.GlobalUnprotect();
                }
                return RTProtectedLicenseKey;
            }
        }

        /// <summary>
        /// All paths are set before Load, which reads them. TracesFullPath has no extension.
        /// </summary>
        private SettingsManager() {
            SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ALVAVEX software GmbH\\ALVAVEX fairbrieft client";
            SettingsFullPath = SettingsPath + "\\" + SettingsFile;
            TracesFullPath = SettingsPath + "\\" + BaseTracesFile;
            TemplateSettingsFullPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\System32\\spool\\drivers\\x64\\3\\AlvavexFairbrieftClient_3.conf";
            Load();
        }

        public Settings Settings { get; set; }

        /// <summary>
        /// Built when the type is first used, so the initial load happens then, once. Later loads
        /// come only through Reload.
        /// </summary>
        public static SettingsManager Instance { get; } = new SettingsManager();

        /// <summary>
        /// The template is read first. The user's file wins when it exists. Without one, the
        /// template serves both as the settings and as the source of locks. With neither, the
        /// declared defaults apply. On error, Settings keeps its earlier value, and on the first
        /// load, which has none, the declared defaults apply.
        /// </summary>
        private void Load() {
            try {
                string TemplateSerializedSettings = null;
                if (File.Exists(TemplateSettingsFullPath)) {
                     TemplateSerializedSettings = File.ReadAllText(TemplateSettingsFullPath);
                }
                // Creates the settings folder if it is missing, so Save can later write the file
                // there.
                new FileInfo(SettingsFullPath).Directory.Create();
                if (File.Exists(SettingsFullPath)) {
                    Settings = new Settings(File.ReadAllText(SettingsFullPath), TemplateSerializedSettings);
                } else if (!string.IsNullOrWhiteSpace(TemplateSerializedSettings)) {
                    Settings = new Settings(TemplateSerializedSettings, TemplateSerializedSettings);
                } else {
                    Settings = new Settings();
                }
            } catch (Exception e) {
                QuickLogger.LogError($"[SettingsManager] {e}");
                if (Settings == null) {
                    Settings = new Settings();
                }
            }
        }

        /// <summary>
        /// Failures such as an unwritable file are only logged, and the caller is not told.
        /// </summary>
        public void Save() {
            try {
                File.WriteAllText(SettingsFullPath, Settings.ToString());
            } catch (Exception e) {
                QuickLogger.LogError($"[SettingsManager] {e}");
            }
        }

        /// <summary>
        /// Saving first keeps the current in-memory values. The load then reapplies template locks
        /// and feature limits to them.
        /// </summary>
        public void Reload() {
            QuickLogger.LogInfo("Reloading SettingsManager...");
            Save();
            Load();
            QuickLogger.LogInfo("Settings reloaded");
        }
    }
}
