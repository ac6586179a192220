/*
 * Tests feed argument arrays to a ParametersParser whose handlers record what they receive: names
 * after -- match registered switches and parameters in any letter case, a parameter takes the next
 * argument as its value, and other arguments go to the constructor's handler in order.
 */
using System.Collections.Generic;
using FairbrieftClient.Utils;
using Xunit;

namespace FairbrieftClient.Tests
{
    public class ParametersParserTests
    {
        readonly List<string> Files = new List<string>();
        readonly List<string> Calls = new List<string>();
        readonly ParametersParser Parser;

        /// <summary>
        /// xUnit runs this constructor before each test, so Files, Calls and the registrations
        /// start fresh.
        /// </summary>
        public ParametersParserTests()
        {
            // Registered as App.xaml.cs does it.
            Parser = new ParametersParser(Arg => Files.Add(Arg));
            Parser.RegisterSwitch("DeleteAfterUsage", () => Calls.Add("DeleteAfterUsage"));
            Parser.RegisterParameter("PrintType", Arg => Calls.Add("PrintType=" + Arg), false);
            Parser.RegisterParameter("Language", Arg => Calls.Add("Language=" + Arg), false);
        }

        [Fact]
        public void SwitchesParametersAndPlainArgumentsReachTheirHandlers()
        {
            Parser.Parse(new[] { "--deleteafterusage", "/tmp/a.pdf", "--PRINTTYPE", "Duplex", "/tmp/b.pdf" });

            Assert.Equal(new[] { "DeleteAfterUsage", "PrintType=Duplex" }, Calls);
            Assert.Equal(new[] { "/tmp/a.pdf", "/tmp/b.pdf" }, Files);
        }

        [Fact]
        public void ParameterWithoutValueIsSkipped()
        {
            // A parameter followed by another name or by nothing gets no call, but the name after
            // it is still read.
            Parser.Parse(new[] { "--Language", "--DeleteAfterUsage", "--PrintType" });

            Assert.Equal(new[] { "DeleteAfterUsage" }, Calls);
            Assert.Empty(Files);
        }

        [Fact]
        public void UnknownNameIsSkippedAndTheRestParsed()
        {
            Parser.Parse(new[] { "--Unknown", "--Language", "de", "/tmp/a.pdf" });

            Assert.Equal(new[] { "Language=de" }, Calls);
            Assert.Equal(new[] { "/tmp/a.pdf" }, Files);
        }

        [Fact]
        public void CredentialValuesAreNotLogged()
        {
            // Registered with true, its value stays out of the log, while PrintType, registered
            // with false, has its value logged.
            Parser.RegisterParameter("ProxyPassword", Arg => Calls.Add("ProxyPassword"), true);

            Parser.Parse(new[] { "--ProxyPassword", "Pw-4f9c2e", "--PrintType", "Simplex-4f9c2e" });

            Assert.Equal(new[] { "ProxyPassword", "PrintType=Simplex-4f9c2e" }, Calls);
            var Log = LogFile.Read();
            Assert.Contains("Simplex-4f9c2e", Log);
            Assert.DoesNotContain("Pw-4f9c2e", Log);
        }
    }
}
