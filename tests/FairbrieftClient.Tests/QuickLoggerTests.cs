using System;
using System.IO;
using FairbrieftClient.UI;
using Xunit;

namespace FairbrieftClient.Tests
{
    /// <summary>
    /// The client's log file, read while QuickLogger holds it open.
    /// </summary>
    static class LogFile
    {
        public static readonly string FullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ALVAVEX software GmbH", "ALVAVEX fairbrieft client", "fairBrieftClient.log");

        public static string Read()
        {
            using (var Stream = File.Open(FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var Reader = new StreamReader(Stream)) {
                return Reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Trimming cuts the log that every test writes to, so it runs alone.
    /// </summary>
    [CollectionDefinition(nameof(QuickLoggerTests), DisableParallelization = true)]
    public class QuickLoggerCollection { }

    [Collection(nameof(QuickLoggerTests))]
    public class QuickLoggerTests
    {
        [Fact]
        public void TrimLogFileKeepsTheLastBytesAndLoggingGoesOn()
        {
            var Marker = Guid.NewGuid().ToString("N");
            QuickLogger.LogInfo(new string('x', 2000) + Marker);

            QuickLogger.TrimLogFile(1000);

            var Kept = LogFile.Read();
            Assert.Equal(new string('x', 1000 - Marker.Length - Environment.NewLine.Length) + Marker + Environment.NewLine, Kept);

            // A log no longer than the limit stays whole, and the logger writes on after a trim.
            QuickLogger.TrimLogFile();
            QuickLogger.LogInfo("after " + Marker);
            var Grown = LogFile.Read();
            Assert.StartsWith(Kept, Grown);
            Assert.EndsWith("[INFO] after " + Marker + Environment.NewLine, Grown);
        }

        [Fact]
        public void LoggingGoesOnWhenTheTrimFails()
        {
            var Marker = Guid.NewGuid().ToString("N");

            // The log was deleted while the client runs, so the trim cannot open it.
            File.Delete(LogFile.FullPath);
            QuickLogger.TrimLogFile(1000);
            QuickLogger.LogInfo("after " + Marker);

            Assert.EndsWith("[INFO] after " + Marker + Environment.NewLine, LogFile.Read());
        }
    }
}
