using Alvavex.Wrappers;
using FairbrieftClient.TextToolbox.Library;
using FairbrieftClient.UI;
using Xunit;

namespace FairbrieftClient.Tests
{
    /// <summary>
    /// The work behind the licence: the address test JobData.CheckAddresses runs on the region
    /// texts, and a PDF module call as JobData makes it, with the client's licence.
    /// </summary>
    public class AddressCheckTests
    {
        [Fact]
        public void SenderAndRecipientAreTestedEachInItsOwnItem()
        {
            var Result = TextToolboxUtils.TestSenderRecipient("Max Muster\nHauptstr. 1\n12345 Berlin", "Max Muster");

            Assert.True(Result.Item1);
            Assert.False(Result.Item2);
        }

        [Fact]
        public void PdfModuleRefusalReachesCallerAsLicenseJobException()
        {
            // As JobData.CheckPDFA asks for the PDF version of a letter.
            var Error = Assert.Throws<JobException>(() => PdfModule.GetVersionInfo(PdfModule.EscapeInputFilename("/tmp/letter.pdf"),
                SettingsManager.LicenseCompany, SettingsManager.LicenseKey));

            Assert.Equal((uint)ErrorType.License, Error.ErrorCode);
            Assert.Equal("License not valid", Error.Message);
        }
    }
}
