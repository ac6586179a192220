/*
 * Performs a login through a FairbrieftJob. CanLogin loads the job with the trimmed user name, the
 * password and the login operation, plus whichever proxy, base URL and trace-file settings are
 * non-blank. It then runs the job with ExecuteNoThrow and reads the outcome back from job
 * properties. The out values are reset first, so any failure path that does not overwrite them
 * leaves an empty bearer, zero and false.
 */
namespace Alvavex.Wrappers
{
    using FairbrieftClient.UI;
    using System;

    public static class FairbrieftUtils
    {
        /// <summary>
        /// Signs in by running a login FairbrieftJob. Returns true only when the job succeeds and
        /// hands back a non-empty bearer. Any exception inside is logged and makes it return false
        /// with ErrorCode Unknown.
        /// </summary>
        public static bool CanLogin(string Username, string Password, out string Bearer, out int ErrorCode, out bool IsTestAccount, string BaseURL, ProxyType ProxyProtocol, string ProxyHost, int ProxyPort, string ProxyUserName, string ProxyPassword, string TraceFilename)
        {
            // Out parameters must be assigned before any return, and these defaults are what the
            // exception path leaves in Bearer and IsTestAccount.
            Bearer = "";
            ErrorCode = 0;
            IsTestAccount = false;
            try
            {
                using (var job = new FairbrieftJob())
                {
                    job.SetProperty(FairbrieftProperties.Username, Username.Trim());
                    job.SetProperty(FairbrieftProperties.Password, Password);
                    job.SetProperty(FairbrieftProperties.Operation, FairbrieftOperations.Login);
                    if (!string.IsNullOrWhiteSpace(ProxyHost))
                    {
                        // When a proxy user name is longer than three characters, only its first
                        // three are logged, followed by "***". Shorter or null names are logged as
                        // given.
                        QuickLogger.LogInfo(string.Format("Login using proxy ({0}) {1}@{2}:{3}", ProxyProtocol, ProxyUserName != null && ProxyUserName.Length > 3 ? ProxyUserName.Substring(0, 3) + "***" : ProxyUserName, ProxyHost, ProxyPort));
                        job.SetProperty(FairbrieftProperties.ProxyType, ProxyProtocol.ToString());
                        job.SetProperty(FairbrieftProperties.ProxyHost, ProxyHost);
                        // A port of zero or less is left unset on the job.
                        if (ProxyPort > 0)
                            job.SetProperty(FairbrieftProperties.ProxyPort, ProxyPort.ToString());
                        // Proxy credentials are sent only as a pair, so if either one is blank,
                        // neither is set.
                        if (!string.IsNullOrWhiteSpace(ProxyUserName) && !string.IsNullOrWhiteSpace(ProxyPassword))
                        {
                            job.SetProperty(FairbrieftProperties.ProxyUserName, ProxyUserName);
                            job.SetProperty(FairbrieftProperties.ProxyPassword, ProxyPassword);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(BaseURL))
                        job.SetProperty(FairbrieftProperties.BaseURL, BaseURL);
                    if (!string.IsNullOrWhiteSpace(TraceFilename))
                        job.SetProperty(FairbrieftProperties.TraceFilename, TraceFilename);
                    var status = job.ExecuteNoThrow();
                    // A non-zero status means failure, but the error code is still read from the
                    // job. A non-numeric error code makes int.Parse throw into the catch below,
                    // which reports Unknown instead.
                    if (status != 0)
                    {
                        var lastServerReply = job.GetProperty(FairbrieftProperties.LastServerReply);
                        ErrorCode = int.Parse(job.GetProperty(FairbrieftProperties.ErrorCode));
                        QuickLogger.LogError("Login error server reply: '" + lastServerReply + "'");
                        return false;
                    }
                    IsTestAccount = job.GetProperty(FairbrieftProperties.IsTestAccount) == "1";
                    Bearer = job.GetProperty(FairbrieftProperties.Authorization);
                    ErrorCode = int.Parse(job.GetProperty(FairbrieftProperties.ErrorCode));
                    return Bearer != "";
                }
            }
            catch (Exception e)
            {
                QuickLogger.LogError("Login error: " + e);
                ErrorCode = (int)Wrappers.ErrorCode.Unknown;
            }
            return false;
        }
    }
}
