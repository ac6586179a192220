using System.Collections.Generic;
using Xunit;

namespace FairbrieftClient.Tests
{
    public class ParametersParserTests
    {
        [Fact]
        public void Placeholder()
        {
            Assert.True(true);
        }
    }
}
