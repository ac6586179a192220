/*
 * Holds the client's account, print, server, backup and proxy options, and converts them to and
 * from tab-indented JSON. FromString lowers every key, then reads each option, keeping the current
 * value for most absent keys and for enum names that do not parse. It then checks BaseURL, picks
 * the channel Features, applies any values locked by an optional template, and finally bends
 * Color, Duplex, Envelope and Grammage to what Features allows. DumpSettings writes the same keys
 * back, with protected credentials for storage or masked ones for logs. CheckMaskRules parses
 * CheckMask on first read and caches the result.
 */
using System;
using SimpleJSON;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Alvavex.Wrappers;
using FairbrieftClient.Utils;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;
using FairbrieftClient.UI.News;

namespace FairbrieftClient.UI {
    /// <summary>
    /// Settings class, used to store different app and printing code properties.
    /// </summary>
    class Settings {
        /// <summary>
        /// Mutex for lazy accessor to CheckMaskRules
        /// </summary>
        static readonly object CheckMaskRulesMutex = new object();
        /// <summary>
        /// Inner rules, lazy-loaded and parsed from CheckMask.
        /// </summary>
        CheckMaskRuleSet InternalCheckMaskRules;

        #region Public Properties
        /// <summary>
        /// User's login
        /// </summary>
        public string Username { get; set; } = "";
        /// <summary>
        /// User's password
        /// </summary>
        public string Password { get; set; } = "";
        /// <summary>
        /// Server base URL
        /// </summary>
        public string BaseURL { get; set; } = "";
        /// <summary>
        /// Remember password ?
        /// </summary>
        public bool Remember { get; set; } = true;
        /// <summary>
        /// Print in color ?
        /// </summary>
        public bool Color { get; set; } = true;
        /// <summary>
        /// Print in duplex ?
        /// </summary>
        public bool Duplex { get; set; } = true;
        /// <summary>
        /// Grammage type
        /// </summary>
        public Grammage Grammage { get; set; }
        /// <summary>
        /// Confidentiality level
        /// </summary>
        public Certified Certified { get; set; }
        /// <summary>
        /// Envelope type
        /// </summary>
        public Envelope Envelope { get; set; } = Envelope.Automatic;
        /// <summary>
        /// Priority level of delivery
        /// </summary>
        public Priority Priority { get; set; }
        /// <summary>
        /// Does the recipient give a receipt upon delivery ?
        /// </summary>
        public ReceiptNotification ReceiptNotification { get; set; }
        /// <summary>
        /// Number of delivery attempts
        /// </summary>
        public int DeliveryAttempts { get; set; }
        /// <summary>
        /// Should the client write extended traces ?
        /// </summary>
        public bool ExtendedTraces { get; set; }
        /// <summary>
        /// Serialized rules to translate the checkmask into address alignment
        /// </summary>
        public string CheckMask { get; set; } = "";
        /// <summary>
        /// How many jobs may be handled in parallel
        /// </summary>
        public int Threads { get; set; } = 4;
        /// <summary>
        /// Should PDFs be aligned partially ?
        /// </summary>
        public bool PartialDocumentAlignment {
            get;
            set;
        } = true;
        /// <summary>
        /// Forced language for user messages
        /// </summary>
        public String Language { get; set; } = "de";
        /// <summary>
        /// Should the client forcibly use it's set language and ignore the language requested by the Brewer ?
        /// </summary>
        public bool IgnoreBrewerLanguage { get; set; }
        /// <summary>
        /// Should we copy PDFs somewhere except FairbrieftClient working dir ?
        /// </summary>
        public bool BackupEnabled { get; set; }
        /// <summary>
        /// The path where we want to backup the PDFs
        /// </summary>
        public string BackupPath { get; set; } = "";

        /// <summary>
        /// A personal description of the settings (at most 255 characters)
        /// </summary>
        public String Description { get; set; } = "";

        /// <summary>
        /// Backing field for HideSingleOptions. Neither DumpSettings nor FromString handles this
        /// value, so it starts as false on each load unless a template locks it through
        /// SetSettingsToLockedValues.
        /// </summary>
        private bool InternalHideSingleOptions;

        /// <summary>
        /// Should hide single selectable options like color mode or duplex
        /// </summary>
        public bool HideSingleOptions {
            get { return InternalHideSingleOptions; }
            set {
                if (InternalHideSingleOptions != value) {
                    InternalHideSingleOptions = value;
                }
            }
        }
        /// <summary>
        /// Should use brewer-computed print settings ?
        /// </summary>
        public bool UseBrewerPrintSettings { get; set; }

        /// <summary>
        /// Documents attached at the end of each job
        /// </summary>
        public ObservableCollection<string> EndAttachments { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// The limit number of attachments for EndAttachments.
        /// </summary>
        public int MaxEndAttachments { get { return 5; } }

        /// <summary>
        /// Settings that are locked by the template settings
        /// </summary>
        public JSONObject Locked { get; private set; }

        /// <summary>
        /// The actual encapsulation for features of current channel
        /// </summary>
        public IFeatures Features { get; private set; } = new FeaturesGermany();

        /// <summary>
        /// Is the automatic address alignment turned on ?
        /// </summary>
        public bool AutoPositionAddresses { get; private set; }

        /// <summary>
        /// Should the left margin be detected automatically ?
        /// </summary>
        public bool AutoDetectLeftMargin { get; private set; } = true;

        #endregion

        #region Networking settings

        /// <summary>
        /// Type of proxy protocol
        /// </summary>
        public ProxyType ProxyProtocol { get; set; }
        /// <summary>
        /// Proxy's address
        /// </summary>
        public string ProxyHost { get; set; } = "";
        /// <summary>
        /// Proxy's port number
        /// </summary>
        public int ProxyPort { get; set; } = 8080;
        /// <summary>
        /// Proxy username
        /// </summary>
        public string ProxyUserName { get; set; } = "";
        /// <summary>
        /// Proxy password
        /// </summary>
        public string ProxyPassword { get; set; } = "";

        #endregion

        /// <summary>
        /// Constructor from JSON-serialized settings 
        /// </summary>
        /// <param name="Serialized">JSON-encoded settings</param>
        public Settings(string Serialized, string TemplateSerialized = null) {
            // Parses the user JSON and, when given, the template that supplies locked values. A
            // parse failure is logged inside FromString. Anything not yet read when it fails keeps
            // its declared default.
            FromString(Serialized, TemplateSerialized);
        }

        /// <summary>
        /// Stored as an enum name. DumpSettings writes its ToString, and FromString keeps the
        /// current value when the stored name does not parse.
        /// </summary>
        public NewsVersions Version { get; set; }
        /// <summary>
        /// SettingsManager uses this when there is neither a settings file nor a template, and when
        /// the first load fails.
        /// </summary>
        public Settings() {
            /* Defaults are set in variable declarations*/
        }

        /// <summary>
        /// Parses CheckMask on the first read only and caches the result for all later reads, even
        /// if CheckMask is assigned afterwards. The mutex is static, so parsing is serialised
        /// across all Settings instances.
        /// </summary>
        public CheckMaskRuleSet CheckMaskRules {
            get {
                if (InternalCheckMaskRules == null) {
                    lock (CheckMaskRulesMutex) {
                        try {
                            InternalCheckMaskRules = CheckMaskRuleSet.Parse(CheckMask);
                        } catch (Exception e) {
                            QuickLogger.LogError("Cannot parse checkmask: " + e.ToString());
                            // A mask that fails to parse yields an empty rule set rather than
                            // null. Callers never get null, and later reads return the cached
                            // empty set without parsing again.
                            InternalCheckMaskRules = new CheckMaskRuleSet(); /* empty set*/
                        }
                    }
                }
                return InternalCheckMaskRules;
            }
        }


        /// <summary>
        /// Storage form with credentials included and passwords passed through LocalProtect.
        /// SettingsManager.Save writes this text to disk.
        /// </summary>
        public override string ToString() {
            return DumpSettings(true);
        }

        /// <summary>
        /// With DumpCredentials false, user names are cut to their first three characters plus
        /// "***" (for example "operator" becomes "ope***", while "bob" stays "bob"), and passwords
        /// become six asterisks, giving a form fit for logs.
        /// </summary>
        public string DumpSettings(bool DumpCredentials) {
            // When Remember is false, Password is blanked on the instance for the length of the
            // dump, so the output holds an empty password. The value saved here is restored just
            // before returning.
            var SavedPassword = Password;
            if (!Remember) {
                Password = "";
            }
            JSONNode ret = new JSONObject();
            if (DumpCredentials) {
                ret.Add("Username", new JSONString(Username));
                // When Remember is false, this writes the protected form of an empty string.
                ret.Add("Password", new JSONString(Password.LocalProtect()));
            } else {
                ret.Add("Username", new JSONString(Username.Length > 3 ? Username.Substring(0, 3) + "***" : Username));
                ret.Add("Password", new JSONString("******"));
            }
            ret.Add("Remember", new JSONBool(Remember));

            ret.Add("Color", new JSONBool(Color));
            ret.Add("PartialDocumentAlignment", new JSONBool(PartialDocumentAlignment));
            ret.Add("Duplex", new JSONBool(Duplex));
            // Enums are written by name, and FromString parses them back ignoring case.
            ret.Add("Grammage", new JSONString(Grammage.ToString()));
            ret.Add("Certified", new JSONString(Certified.ToString()));
            ret.Add("Envelope", new JSONString(Envelope.ToString()));
            ret.Add("Priority", new JSONString(Priority.ToString()));
            ret.Add("ReceiptNotification", new JSONString(ReceiptNotification.ToString()));
            ret.Add("DeliveryAttempts", new JSONNumber(DeliveryAttempts));
            ret.Add("ExtendedTraces", new JSONBool(ExtendedTraces));
            ret.Add("BaseURL", new JSONString(BaseURL));
            ret.Add("CheckMask", new JSONString(CheckMask));
            ret.Add("Threads", new JSONNumber(Threads));
            ret.Add("Language", new JSONString(Language));
            ret.Add("Description", new JSONString(Description));
            ret.Add("IgnoreBrewerLanguage", new JSONBool(IgnoreBrewerLanguage));
            ret.Add("UseBrewerPrintSettings", new JSONBool(UseBrewerPrintSettings));
            ret.Add("BackupEnabled", new JSONBool(BackupEnabled));
            ret.Add("BackupPath", new JSONString(BackupPath));
            ret.Add("ProxyProtocol", new JSONString(ProxyProtocol.ToString()));
            ret.Add("ProxyHost", new JSONString(ProxyHost));
            ret.Add("ProxyPort", new JSONNumber(ProxyPort));
            ret.Add("AutoPositionAddresses", new JSONBool(AutoPositionAddresses));
            ret.Add("AutoDetectLeftMargin", new JSONBool(AutoDetectLeftMargin));
            ret.Add("Version", new JSONString(Version.ToString()));
            if (DumpCredentials) {
                ret.Add("ProxyUserName", new JSONString(ProxyUserName));
                ret.Add("ProxyPassword", new JSONString(ProxyPassword.LocalProtect()));
            } else {
                ret.Add("ProxyUserName", new JSONString(ProxyUserName.Length > 3 ? ProxyUserName.Substring(0, 3) + "***" : ProxyUserName));
                ret.Add("ProxyPassword", new JSONString("******"));
            }
            // Only the first MaxEndAttachments (5) entries are written. For example, a collection
            // of 7 entries yields an array of 5.
            var ea = new JSONArray();
            for (var c = 0; c < EndAttachments.Count; c++) {
                if (c >= MaxEndAttachments) {
                    break;
                }
                ea.Add(new JSONString(EndAttachments[c]));
            }
            ret.Add("EndAttachments", ea);
            Password = SavedPassword;
            // Tab-indented output. FromString reads it back, since keys are lowered there.
            return ret.ToString("\t");
        }

        /// <summary>
        /// Keys are lowered once, so every lookup below uses the lowercase name and stored keys
        /// match whatever their case. All reads run in order inside one try. If any step throws,
        /// properties set before it keep their new values, later ones keep their previous values,
        /// and the feature and lock steps are skipped.
        /// </summary>
        public void FromString(string Serialized, string TemplateSerialized) {
            try {
                var json = JSONNode.Parse(Serialized).KeysToLower();
                /*
                 * Credentials
                 */
                Username = (string)SafeNodeRead(json["Username".ToLower()], new JSONString(Username));
                // Unlike the other keys, a missing or blank password becomes empty instead of
                // keeping the current value.
                Password = SafePasswordNodeRead(json["Password".ToLower()]);
                Remember = (bool)SafeNodeRead(json["Remember".ToLower()], new JSONBool(Remember));

                /*
                 * Print options
                 */
                Color = (bool)SafeNodeRead(json["Color".ToLower()], new JSONBool(Color));
                Duplex = (bool)SafeNodeRead(json["Duplex".ToLower()], new JSONBool(Duplex));
                PartialDocumentAlignment = (bool)SafeNodeRead(json["PartialDocumentAlignment".ToLower()], new JSONBool(PartialDocumentAlignment));
                // Reading CheckMask does not reset rules already cached by CheckMaskRules.
                CheckMask = (string)SafeNodeRead(json["CheckMask".ToLower()], new JSONString(CheckMask));
                Envelope = this.SafeEnumNodeRead(json["Envelope".ToLower()], Envelope);
                Priority = this.SafeEnumNodeRead(json["Priority".ToLower()], Priority);
                Certified = this.SafeEnumNodeRead(json["Certified".ToLower()], Certified);
                ReceiptNotification = this.SafeEnumNodeRead(json["ReceiptNotification".ToLower()], ReceiptNotification);
                DeliveryAttempts = (int)SafeNodeRead(json["DeliveryAttempts".ToLower()], new JSONNumber(DeliveryAttempts));
                Grammage = this.SafeEnumNodeRead(json["Grammage".ToLower()], Grammage);

                /*
                 * Server settings
                 */
                BaseURL = (string)SafeNodeRead(json["BaseURL".ToLower()], new JSONString(BaseURL));
                Language = (string)SafeNodeRead(json["Language".ToLower()], new JSONString(Language));
                // Description is cut to at most 255 characters. For example, 300 characters in the
                // file leave the first 255.
                Description = Truncate((string)SafeNodeRead(json["Description".ToLower()], new JSONString(Description)), 255);

                /*
                 * UI
                 */
                IgnoreBrewerLanguage = (bool)SafeNodeRead(json["IgnoreBrewerLanguage".ToLower()], new JSONBool(IgnoreBrewerLanguage));
                UseBrewerPrintSettings = (bool)SafeNodeRead(json["UseBrewerPrintSettings".ToLower()], new JSONBool(UseBrewerPrintSettings));

                /*
                 * Backup
                 */
                BackupEnabled = (bool)SafeNodeRead(json["BackupEnabled".ToLower()], new JSONBool(BackupEnabled));
                BackupPath = (string)SafeNodeRead(json["BackupPath".ToLower()], new JSONString(BackupPath));

                /*
                 * Networking
                 */
                ProxyHost = (string)SafeNodeRead(json["ProxyHost".ToLower()], new JSONString(ProxyHost));
                ProxyUserName = (string)SafeNodeRead(json["ProxyUserName".ToLower()], new JSONString(ProxyUserName));
                ProxyPassword = SafePasswordNodeRead(json["ProxyPassword".ToLower()]);
                ProxyPort = (int)SafeNodeRead(json["ProxyPort".ToLower()], new JSONNumber(ProxyPort));
                ProxyProtocol = this.SafeEnumNodeRead(json["ProxyProtocol".ToLower()], ProxyProtocol);
                Threads = (int)SafeNodeRead(json["Threads".ToLower()], new JSONNumber(Threads));
                ExtendedTraces = (bool)SafeNodeRead(json["ExtendedTraces".ToLower()], new JSONBool(ExtendedTraces));

                /*
                 * Printing
                 */
                AutoPositionAddresses = (bool)SafeNodeRead(json["AutoPositionAddresses".ToLower()], new JSONBool(AutoPositionAddresses));
                AutoDetectLeftMargin = (bool)SafeNodeRead(json["AutoDetectLeftMargin".ToLower()], new JSONBool(AutoDetectLeftMargin));
                // Version is read like the print enums: an unknown name leaves the current value.
                Version = this.SafeEnumNodeRead(json["Version".ToLower()], Version);

                /*
                 * End sheet attachments go here :
                 */
                EndAttachments.Clear();
                // The list is cleared first, so a reload replaces the earlier entries rather than
                // appending. Entries past the fifth are skipped. Each element must be a JSON
                // string node, or the cast in the loop throws and the outer catch ends the load
                // here.
                if (json["EndAttachments".ToLower()] != null) {
                    foreach (JSONString JSONAttachment in json["EndAttachments".ToLower()].AsArray) {
                        if (EndAttachments.Count < MaxEndAttachments) {
                            // JSONString converts implicitly to its string value.
                            EndAttachments.Add(JSONAttachment);
                        }
                    }
                }

                /*
                 * Get rid of bad base URLs
                 */
                FilterBaseURL();

                /*
                 * What features does the channel currently have ?
                 */
                if (BaseURL.Contains("backend-test-es.") || BaseURL.Contains("letter-es.example")) {
                    // The URL check runs first, so a rejected address is already empty and the
                    // channel stays on the FeaturesGermany default. Only a validated URL
                    // containing one of these host fragments switches to FeaturesSpain. This
                    // choice also decides which template section GetLocked reads.
                    Features = new FeaturesSpain();
                }
                QuickLogger.LogInfo("Using server features: " + Features.GetType().Name);

                /*
                 * Process locked setting
                 */
                Locked = GetLocked(TemplateSerialized);
                // Locked values overwrite what the user file held. The channel features are then
                // narrowed to the locked options. IntersectWithPreference reports locked options
                // the channel cannot offer, and these are only logged.
                if (Locked.Count > 0) {
                    SetSettingsToLockedValues(TemplateSerialized, Locked);
                    IList<string> IncompatibleFeatures;
                    Features = Alvavex.Wrappers.Features.IntersectWithPreference(Features, GetFeatures(Locked), out IncompatibleFeatures);
                    if (IncompatibleFeatures.Count > 0) {
                        QuickLogger.LogError("Incompatible locked settings:");
                        foreach (var incompatibleStr in IncompatibleFeatures) {
                            QuickLogger.LogError($">> {incompatibleStr}");
                        }
                    }
                }

                /*
                 * Validate the fetched features against current settings
                 */
                AdaptToFeatures();
            } catch {
                // Any failure, including malformed JSON in the settings or the template, lands
                // here, and the exception itself is not logged. If it came before the lock step,
                // Locked stays null.
                QuickLogger.LogError("Cannot load serialized settings, default values will be used instead.");
            }
        }

        /// <summary>
        /// Filter out possible attack URLs before targeting the default one.
        /// </summary>
        private void FilterBaseURL() {
            if (string.IsNullOrWhiteSpace(BaseURL)) {
                /*
                 * Empty URL means the default server
                 */
                return;
            }
            var Validated = false;
            try {
                // Only the host part is checked, by suffix against each entry of AllowedDomains. A
                // string that Uri cannot parse throws, is logged, and counts as not validated.
                var Host = new Uri(BaseURL).Host;
                foreach (var AllowedDomain in Alvavex.Wrappers.FairbrieftPrinterSettings.AllowedDomains) {
                    if (Host.EndsWith(AllowedDomain)) {
                        Validated = true;
                        QuickLogger.LogInfo("Server address validated");
                        break;
                    }
                }
            } catch (Exception e) {
                QuickLogger.LogError($"Wrong server address found: \"{ BaseURL }\", {e}");
            }
            if (!Validated) {
                QuickLogger.LogWarning($"Address could not be validated: \"{ BaseURL }\", defaulting to main server");
                // An empty BaseURL means the default server, as the check at the top of this
                // method states.
                BaseURL = "";
            }
        }
        /// <summary>
        /// Builds a feature set that allows only the locked choices. A locked Color of true allows
        /// color and forbids black and white, and false does the reverse; Duplex splits simplex and
        /// duplex the same way. Grammage, Envelope and Certified become equality tests against the
        /// locked enum. An absent or unparsable entry leaves its test accepting every value.
        /// Suitable envelopes still come from the current Features.
        /// </summary>
        private IFeatures GetFeatures(JSONObject Locked) {
            bool bw = true, color = true, simplex = true, duplex = true;
            var grammageCheck = new Func<Grammage, bool>(_ => true);
            var envelopeCheck = new Func<Envelope, bool>(_ => true);
            var certifiedCheck = new Func<Certified, bool>(_ => true);
            if (Locked["Color".ToLower()] != null) {
                var ModeIsColor = Locked["Color".ToLower()].AsBool;
                bw = !ModeIsColor;
                color = ModeIsColor;
            }
            if (Locked["Duplex".ToLower()] != null) {
                var ModeIsDuplex = Locked["Duplex".ToLower()].AsBool;
                simplex = !ModeIsDuplex;
                duplex = ModeIsDuplex;
            }
            if (Locked["Grammage".ToLower()] != null) {
                if (Enum.TryParse<Grammage>(Locked["Grammage".ToLower()], true, out var LockedGrammage)) {
                    grammageCheck = (Gr) => Gr == LockedGrammage;
                }
            }
            if (Locked["Envelope".ToLower()] != null) {
                if (Enum.TryParse<Envelope>(Locked["Envelope".ToLower()], true, out var LockedEnvelope)) {
                    envelopeCheck = (Env) => Env == LockedEnvelope;
                }
            }
            if (Locked["Certified".ToLower()] != null) {
                if (Enum.TryParse<Certified>(Locked["Certified".ToLower()], true, out var LockedCertified)) {
                    certifiedCheck = (Cer) => Cer == LockedCertified;
                }
            }
            return new FeaturesBuilder(bw, color, simplex, duplex, false, grammageCheck, envelopeCheck, certifiedCheck, Features.GetSuitableEnvelopes);
        }
        /// <summary>
        /// Picks the template's locked object for the current channel. For FeaturesGermany it reads
        /// the entry keyed "featuresgermany.locked", falling back to a top-level "locked". For
        /// FeaturesSpain it reads only "featuresspain.locked". A missing template, a missing entry
        /// or an entry that is not an object gives an empty object, so callers can test Count.
        /// Template parse errors propagate to the caller's catch.
        /// </summary>
        private JSONObject GetLocked(string TemplateSerialized) {
            if (!string.IsNullOrWhiteSpace(TemplateSerialized)) {
                var Template = JSONNode.Parse(TemplateSerialized).KeysToLower();
                if (Features is FeaturesGermany) {
                    if (Template["featuresgermany.locked"] is JSONObject FeaturesLocked) {
                        return FeaturesLocked;
                    }
                    if (Template["locked"] is JSONObject Locked) {
                        return Locked;
                    }
                } else if (Features is FeaturesSpain) {
                    if (Template["featuresspain.locked"] is JSONObject FeaturesLocked) {
                        return FeaturesLocked;
                    }
                } else {
                    QuickLogger.LogWarning("Cannot detect which features are being used. Locked settings are disabled in this session.");
                }
            }
            return new JSONObject();
        }
        /// <summary>
        /// The default is passed as a node so each call site can apply the same implicit cast to
        /// whichever node is returned.
        /// </summary>
        private JSONNode SafeNodeRead(JSONNode Node, JSONNode DefaultValue) {
            if (Node != null) {
                return Node;
            }
            return DefaultValue;
        }
        /// <summary>
        /// Parses the node's text as an enum name, ignoring case. A missing node or an unknown name
        /// returns DefaultValue. For example, "automatic" gives Envelope.Automatic, while a
        /// misspelt name leaves the caller's value unchanged. Enum.TryParse also accepts numeric
        /// text.
        /// </summary>
        private T SafeEnumNodeRead<T>(JSONNode Node, T DefaultValue) where T : struct, IConvertible {
            if (Node != null && Enum.TryParse(Node, true, out T Value)) {
                return Value;
            }
            return DefaultValue;
        }
        /// <summary>
        /// A blank value gives an empty password. Otherwise the text goes through LocalUnprotect,
        /// and if that throws the text is used as it stands, so a plain password typed into the
        /// file still loads.
        /// </summary>
        private string SafePasswordNodeRead(JSONNode Node) {
            if (Node == null || string.IsNullOrWhiteSpace(Node.Value)) {
                return "";
            }
            try {
                return (Node.Value).LocalUnprotect();
            } catch {
                return Node.Value;
            }
        }
        /// <summary>
        /// Math.Min keeps Substring in range when Text is shorter than Length, for example 10
        /// characters against a limit of 255.
        /// </summary>
        private string Truncate(string Text, int Length) {
            return Text.Substring(0, Math.Min(Text.Length, Length));
        }
        /// <summary>
        /// Each locked key is matched, ignoring case, to a public instance property by reflection,
        /// so any public property of a handled type can be locked, including ones FromString never
        /// reads. Only bool, int, string and four enum types are handled. An enum value that fails
        /// to parse falls to the warning branch, and keys naming no property are skipped without a
        /// message.
        /// </summary>
        private void SetSettingsToLockedValues(string TemplateSerialized, JSONObject Locked) {
            if (Locked.Count == 0) {
                return;
            }
            try {
                foreach (var keyValue in Locked) {
                    // A get-only match such as MaxEndAttachments throws on SetValue. The catch
                    // below then logs one error, and no further keys are processed.
                    var prop = GetType().GetProperty(keyValue.Key, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null) {
                        if (prop.PropertyType == typeof(bool)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ keyValue.Value.AsBool }'");
                            prop.SetValue(this, keyValue.Value.AsBool);
                        } else if (prop.PropertyType == typeof(int)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ keyValue.Value.AsInt }'");
                            prop.SetValue(this, keyValue.Value.AsInt);
                        } else if (prop.PropertyType == typeof(string)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ keyValue.Value.Value }'");
                            prop.SetValue(this, keyValue.Value.Value);
                        } else if (prop.PropertyType == typeof(Grammage) && Enum.TryParse<Grammage>(keyValue.Value, true, out var LockedGrammage)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ LockedGrammage }'");
                            prop.SetValue(this, LockedGrammage);
                        } else if (prop.PropertyType == typeof(Envelope) && Enum.TryParse<Envelope>(keyValue.Value, true, out var LockedEnvelope)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ LockedEnvelope }'");
                            prop.SetValue(this, LockedEnvelope);
                        } else if (prop.PropertyType == typeof(Priority) && Enum.TryParse<Priority>(keyValue.Value, true, out var LockedPriority)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ LockedPriority }'");
                            prop.SetValue(this, LockedPriority);
                        } else if (prop.PropertyType == typeof(Certified) && Enum.TryParse<Certified>(keyValue.Value, true, out var LockedCertified)) {
                            QuickLogger.LogInfo($"Found a locked setting => '{ prop.Name }' set to '{ LockedCertified }'");
                            prop.SetValue(this, LockedCertified);
                        } else {
                            QuickLogger.LogWarning($"Property '{ prop.Name }' cannot be locked in current version!");
                        }
                    }
                }
            } catch {
                QuickLogger.LogError("Cannot process locked settings, please check locked settings");
            }
        }
        /// <summary>
        /// Sets Prop when its type is the enum T and Value parses as a T name, ignoring case.
        /// Otherwise Prop is left alone.
        /// </summary>
        private void TestLockedEnum<T>(PropertyInfo Prop, JSONNode Value) where T : struct {
            if (Prop.PropertyType == typeof(T) && Enum.TryParse<T>(Value, true, out var LockedValue)) {
                QuickLogger.LogInfo($"Found a locked setting => '{ Prop.Name }' set to '{ LockedValue }'");
                Prop.SetValue(this, LockedValue);
            }
        }
        /// <summary>
        /// Runs after locks and feature narrowing, so values are checked against the final
        /// Features. A mode the channel forbids flips to its opposite, an unsupported envelope
        /// falls back to Automatic, and an unsupported grammage falls back to G80. Certified and
        /// Priority are not adjusted here.
        /// </summary>
        private void AdaptToFeatures() {
            /* display mode */
            if (Color) {
                if (!Features.IsColorEnabled) {
                    Color = false;
                    QuickLogger.LogWarning("Color mode changed to B/W due to features of target");
                }
            } else {
                if (!Features.IsBWEnabled) {
                    Color = true;
                    QuickLogger.LogWarning("Color mode changed to color due to features of target");
                }
            }
            /* print mode */
            if (Duplex) {
                if (!Features.IsDuplexEnabled) {
                    Duplex = false;
                    QuickLogger.LogWarning("Print mode changed to simplex due to features of target");
                }
            } else {
                if (!Features.IsSimplexEnabled) {
                    Duplex = true;
                    QuickLogger.LogWarning("Print mode changed to duplex due to features of target");
                }
            }
            /* envelope */
            if (!Features.IsEnvelopeEnabled(Envelope)) {
                Envelope = Envelope.Automatic;
                QuickLogger.LogWarning("Envelope changed to Automatic due to features of target");
            }
            /* grammage */
            if (!Features.IsGrammageEnabled(Grammage)) {
                Grammage = Grammage.G80;
                QuickLogger.LogWarning("Grammage changed to G80 due to features of target");
            }
        }
    }
}
