/*
 * Tests build Settings from JSON text, optionally with a template whose locked values override,
 * and read back what DumpSettings writes: true gives the text to save, with passwords protected,
 * and false a masked copy. Along the way they check cleanup on load: limits on description and
 * attachments, the allowed server list, the channel features chosen from the server, and values
 * those features do not offer. The last test runs the shared SettingsManager through Reload and
 * restores both its settings and the file afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alvavex.Wrappers;
using FairbrieftClient.UI;
using FairbrieftClient.UI.News;
using SimpleJSON;
using Xunit;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// An allowed Spain server, used both in the round trip and to pick the Spain features.
        /// </summary>
        const string SpainURL = "https://api.letter-es.example/v1";

        [Fact]
        public void DumpReadBackGivesTheSameSettings()
        {
            // The two private-set flags can only come from a file.
            var Original = new Settings("{\"AutoPositionAddresses\": true, \"AutoDetectLeftMargin\": false}") {
                Username = "someone", Password = "S3cret!", ProxyUserName = "proxyuser", ProxyPassword = "pp",
                BaseURL = SpainURL, Color = false, Duplex = false, PartialDocumentAlignment = false,
                Grammage = Grammage.G120, Certified = Certified.STANDARD, Envelope = Envelope.DL,
                Priority = Priority.WITHIN_24H, ReceiptNotification = ReceiptNotification.BOTH,
                DeliveryAttempts = 3, ExtendedTraces = true, CheckMask = "mask", Threads = 2, Language = "es",
                Description = "desc", IgnoreBrewerLanguage = true, UseBrewerPrintSettings = true,
                BackupEnabled = true, BackupPath = "/tmp/backup", ProxyProtocol = ProxyType.SOCKS5,
                ProxyHost = "proxy.local", ProxyPort = 3128, Version = NewsVersions.VER_3_11_0,
            };
            Original.EndAttachments.Add("/tmp/a.pdf");
            Original.EndAttachments.Add("/tmp/b.pdf");

            // Reading the saved dump back into a new Settings should reproduce every value,
            // including the four credentials checked next.
            var Copy = new Settings(Original.DumpSettings(true));

            // The masked dump lists every other setting, so equal dumps mean equal settings.
            Assert.Equal(Original.DumpSettings(false), Copy.DumpSettings(false));
            Assert.Equal(new[] { "someone", "S3cret!", "proxyuser", "pp" },
                new[] { Copy.Username, Copy.Password, Copy.ProxyUserName, Copy.ProxyPassword });
        }

        [Fact]
        public void MaskedDumpHidesTheCredentials()
        {
            // Username abcdef comes out as abc***, the two-letter proxy user name ab stays as it
            // is, and both passwords, nine and eleven letters long, become the same six asterisks,
            // so their length is not shown.
            var Masked = new Settings { Username = "abcdef", Password = "topsecret", ProxyUserName = "ab", ProxyPassword = "proxysecret" }
                .DumpSettings(false);

            var Json = JSON.Parse(Masked);
            Assert.Equal("abc***", (string)Json["Username"]);
            Assert.Equal("ab", (string)Json["ProxyUserName"]);
            Assert.Equal("******", (string)Json["Password"]);
            Assert.Equal("******", (string)Json["ProxyPassword"]);
            Assert.DoesNotContain("topsecret", Masked);
            Assert.DoesNotContain("proxysecret", Masked);
        }

        [Fact]
        public void SavedPasswordIsProtectedAndReadBack()
        {
            var Dump = new Settings { Password = "topsecret", ProxyPassword = "proxysecret" }.DumpSettings(true);

            var Json = JSON.Parse(Dump);
            foreach (var Key in new[] { "Password", "ProxyPassword" }) {
                Assert.NotEqual("", (string)Json[Key]);
                // Each saved password is Base64 text whose decoded bytes still do not contain the
                // plain word, and the Settings constructor turns it back into the original.
                Assert.DoesNotContain("secret", Encoding.UTF8.GetString(Convert.FromBase64String(Json[Key])));
            }
            Assert.DoesNotContain("secret", Dump);
            var Copy = new Settings(Dump);
            Assert.Equal("topsecret", Copy.Password);
            Assert.Equal("proxysecret", Copy.ProxyPassword);

            // A password stored in plain text is still accepted.
            Assert.Equal("plain", new Settings("{\"Password\": \"plain\"}").Password);

            // Without Remember the password is left out of the dump but kept for the session.
            var Forgetful = new Settings { Remember = false, Password = "topsecret" };
            Assert.Equal("", new Settings(Forgetful.DumpSettings(true)).Password);
            Assert.Equal("topsecret", Forgetful.Password);
        }

        [Fact]
        public void DescriptionIsCutTo255Characters()
        {
            // 300 characters cycling through a to z, so the cut at 255 is visible in the content.
            var Long = string.Concat(Enumerable.Range(0, 300).Select(i => (char)('a' + i % 26)));

            var Read = new Settings("{\"Description\": \"" + Long + "\"}");

            Assert.Equal(Long.Substring(0, 255), Read.Description);
        }

        [Fact]
        public void AtMostFiveAttachmentsAreDumpedAndRead()
        {
            var Seven = Enumerable.Range(1, 7).Select(i => $"/tmp/{i}.pdf").ToArray();
            var Original = new Settings();
            foreach (var Attachment in Seven) {
                Original.EndAttachments.Add(Attachment);
            }

            // Both directions stop at five: the dump keeps 1.pdf to 5.pdf of seven, and reading
            // seven entries keeps the first five.
            var Dumped = JSON.Parse(Original.DumpSettings(false))["EndAttachments"];
            var Read = new Settings("{\"EndAttachments\": [" + string.Join(", ", Seven.Select(a => $"\"{a}\"")) + "]}");

            Assert.Equal(5, Dumped.Count);
            Assert.Equal("/tmp/5.pdf", (string)Dumped[4]);
            Assert.Equal(Seven.Take(5), Read.EndAttachments);
        }

        [Fact]
        public void UnknownServerUrlIsDroppedAndAnAllowedOneKept()
        {
            // A URL outside the allowed list, or text that is no URL at all, leaves BaseURL empty
            // rather than keeping it.
            Assert.Equal("", new Settings("{\"BaseURL\": \"https://evil.example.com/api\"}").BaseURL);
            Assert.Equal("", new Settings("{\"BaseURL\": \"not a url\"}").BaseURL);
            const string Allowed = "https://api.letter-backend.example/v1";
            Assert.Equal(Allowed, new Settings("{\"BaseURL\": \"" + Allowed + "\"}").BaseURL);
        }

        [Fact]
        public void SpainHostChoosesSpainFeatures()
        {
            // The server's host picks the features: this Spain URL gives FeaturesSpain, the other
            // allowed URL FeaturesGermany.
            var Spain = new Settings("{\"BaseURL\": \"" + SpainURL + "\"}");
            var Germany = new Settings("{\"BaseURL\": \"https://api.letter-backend.example/v1\"}");

            Assert.IsType<FeaturesSpain>(Spain.Features);
            Assert.Equal(SpainURL, Spain.BaseURL);
            Assert.IsType<FeaturesGermany>(Germany.Features);
        }

        [Fact]
        public void LockedTemplateValuesAreAppliedAndNarrowTheFeatures()
        {
            // The second argument is a template; its locked values win over the user's Duplex true
            // and Envelope C6, and the features are cut down so that C4 is the only envelope and
            // duplex is off.
            var Locked = new Settings("{\"Duplex\": true, \"Envelope\": \"C6\"}",
                "{\"locked\": {\"Duplex\": false, \"Envelope\": \"C4\"}}");

            Assert.False(Locked.Duplex);
            Assert.Equal(Envelope.C4, Locked.Envelope);
            Assert.True(Locked.Features.IsSimplexEnabled);
            Assert.False(Locked.Features.IsDuplexEnabled);
            Assert.Equal(new[] { Envelope.C4 },
                Enum.GetValues(typeof(Envelope)).Cast<Envelope>().Where(Locked.Features.IsEnvelopeEnabled).ToArray());
        }

        [Fact]
        public void SettingsTheFeaturesDoNotAllowFallBack()
        {
            // The German channel offers no black and white, no DL envelope and no 120 g paper.
            var Adapted = new Settings("{\"Color\": false, \"Envelope\": \"DL\", \"Grammage\": \"G120\"}");

            // Each value falls back: Color to true, DL to Automatic, G120 to G80.
            Assert.True(Adapted.Color);
            Assert.Equal(Envelope.Automatic, Adapted.Envelope);
            Assert.Equal(Grammage.G80, Adapted.Grammage);
        }

        [Fact]
        public void SettingsManagerReloadSavesAndLoadsBack()
        {
            var Manager = SettingsManager.Instance;
            var Kept = Manager.Settings;
            // The manager is shared by the whole process, so its current settings and the file's
            // text, or its absence, are kept for the finally block to put back.
            var KeptFile = File.Exists(Manager.SettingsFullPath) ? File.ReadAllText(Manager.SettingsFullPath) : null;
            try {
                var Changed = new Settings { Username = "reloaded", Password = "topsecret", Description = "saved", Color = false };
                Manager.Settings = Changed;

                // Reload writes the current settings to SettingsFullPath and reads them into a new
                // object, as NotSame shows; the file holds no plain password.
                Manager.Reload();

                Assert.NotSame(Changed, Manager.Settings);
                Assert.Equal("reloaded", Manager.Settings.Username);
                Assert.Equal("topsecret", Manager.Settings.Password);
                Assert.Equal("saved", Manager.Settings.Description);
                // Loading applies the channel's features again: Germany has no black and white.
                Assert.True(Manager.Settings.Color);
                Assert.DoesNotContain("topsecret", File.ReadAllText(Manager.SettingsFullPath));
            } finally {
                Manager.Settings = Kept;
                if (KeptFile == null) {
                    File.Delete(Manager.SettingsFullPath);
                } else {
                    File.WriteAllText(Manager.SettingsFullPath, KeptFile);
                }
            }
        }
    }
}
