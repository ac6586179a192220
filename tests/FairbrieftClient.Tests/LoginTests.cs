/*
 * Tests log in with a Settings object through the same CanLogin call the client makes, against an
 * accounts file written per test into a fresh temporary directory that FAIRBRIEFT_STUB_DIR points
 * to. The constructor writes the file and sets the variable; Dispose restores the variable's
 * earlier value and deletes the directory.
 */
using System;
using System.IO;
using Alvavex.Wrappers;
using FairbrieftClient.UI;
using Xunit;

namespace FairbrieftClient.Tests
{
    /// <summary>
    /// Login as JobsWindowViewModel.CheckLogin runs it (the view model itself needs WPF): the
    /// settings' user, password, server and proxy go to FairbrieftUtils.CanLogin, here against the
    /// letter-service stand-in, whose accounts live in FAIRBRIEFT_STUB_DIR/accounts.txt.
    /// </summary>
    [Collection(nameof(ProcessStateCollection))]
    public class LoginTests : IDisposable
    {
        private readonly string PreviousStubDir = Environment.GetEnvironmentVariable("FAIRBRIEFT_STUB_DIR");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory name.
        /// </summary>
        private readonly string StubDir = Path.Combine(Path.GetTempPath(), "fairbrieft-login-" + Guid.NewGuid().ToString("N"));

        public LoginTests()
        {
            Directory.CreateDirectory(StubDir);
            File.WriteAllText(Path.Combine(StubDir, "accounts.txt"), "alice secret 1\n");
            Environment.SetEnvironmentVariable("FAIRBRIEFT_STUB_DIR", StubDir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FAIRBRIEFT_STUB_DIR", PreviousStubDir);
            Directory.Delete(StubDir, true);
        }

        /// <summary>
        /// Arguments follow CanLogin's order: credentials, the three outputs, server, the proxy's
        /// five fields, and a trace argument that is "traces" only when ExtendedTraces is on and
        /// null otherwise.
        /// </summary>
        private static bool CheckLogin(Settings Settings, out string Bearer, out int ErrorCode, out bool IsTestAccount)
        {
            return FairbrieftUtils.CanLogin(Settings.Username, Settings.Password, out Bearer, out ErrorCode, out IsTestAccount,
                Settings.BaseURL, Settings.ProxyProtocol, Settings.ProxyHost, Settings.ProxyPort, Settings.ProxyUserName, Settings.ProxyPassword,
                Settings.ExtendedTraces ? "traces" : null);
        }

        [Fact]
        public void RightPasswordLogsInWithBearer()
        {
            bool Valid = CheckLogin(new Settings { Username = "alice", Password = "secret" }, out string Bearer, out int ErrorCode, out bool IsTestAccount);

            Assert.True(Valid);
            Assert.False(string.IsNullOrEmpty(Bearer));
            Assert.Equal(0, ErrorCode);
            Assert.True(IsTestAccount);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithCode4()
        {
            bool Valid = CheckLogin(new Settings { Username = "alice", Password = "wrong" }, out string Bearer, out int ErrorCode, out _);

            Assert.False(Valid);
            // A refused login leaves Bearer as an empty string, not null, and ErrorCode 4 marks
            // the wrong password.
            Assert.Equal("", Bearer);
            Assert.Equal(4, ErrorCode);
        }

        [Fact]
        public void ProxyWithoutUserNameLogsIn()
        {
            // A proxy host with no proxy user name must not stop the login.
            bool Valid = CheckLogin(new Settings { Username = "alice", Password = "secret", ProxyHost = "localhost", ProxyUserName = null }, out _, out _, out _);

            Assert.True(Valid);
        }
    }
}
