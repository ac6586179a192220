using Alvavex.Wrappers;
using Xunit;

namespace FairbrieftClient.Tests
{
    public class PdfModuleTests
    {
        // The version info the PDF module reports decides whether a letter is converted to PDF/A.
        [Theory]
        [InlineData("{\"Version\":\"1.7\",\"SpecialVersions\":[\"PDF/UA-1\",\"PDF/A-3b\"]}", false)]
        [InlineData("{\"Version\":\"1.7\",\"SpecialVersions\":[\"PDF/X-4\",\"Not PDF/A\"]}", true)]
        [InlineData("{\"Version\":\"1.7\",\"SpecialVersions\":\"PDF/A-3b\"}", true)]
        [InlineData("{\"Version\":\"1.7\"}", true)]
        public void RequiresPDFAUnlessSpecialVersionIsPdfA(string VersionInfo, bool Expected)
        {
            Assert.Equal(Expected, PdfModule.RequiresPDFA(VersionInfo));
        }
    }
}
