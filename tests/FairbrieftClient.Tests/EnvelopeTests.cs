using System.Collections.Generic;
using Alvavex.Wrappers;
using FairbrieftClient.UI;
using Xunit;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.Tests
{
    public class EnvelopeTests
    {
        // The job: the channel's features list the envelopes a letter fits (JobData.AvailableEnvelopes)
        // and Automatic is resolved to the smallest of them when the settings are sent.
        [Fact]
        public void DefaultChannelResolvesAutomaticToSmallestEnvelope()
        {
            var Available = new Settings().Features.GetSuitableEnvelopes(Grammage.G80, 2, false);

            Assert.Equal(new List<Envelope> { Envelope.Automatic, Envelope.C4, Envelope.C6 }, Available);
            Assert.Equal(Envelope.C6, GetBestEnvelope(Available));
        }

        // G80 is 5 g a page; limits: SEALED 10 (only for 2 pages), DL 20, C6 25, C5 50, C4 500.
        [Theory]
        [InlineData("Spain", Grammage.G80, 2, false, "Automatic,C4,C5,C6,DL,SEALED")]
        [InlineData("Spain", Grammage.G120, 2, false, "Automatic,C4,C5,C6,DL")]   // 15 g: too heavy for SEALED
        [InlineData("Spain", Grammage.G80, 1, false, "Automatic,C4,C5,C6,DL")]    // light enough, but not 2 pages
        [InlineData("Spain", Grammage.G80, 10, true, "Automatic,C4,C5,C6")]       // duplex halves 50 g to 25 g
        [InlineData("Spain", Grammage.G80, 10, false, "Automatic,C4,C5")]
        [InlineData("Spain", Grammage.G80, 100, false, "Automatic,C4")]
        [InlineData("Spain", Grammage.G80, 101, false, "")]                       // over C4: nothing fits
        [InlineData("Germany", Grammage.G80, 10, true, "Automatic,C4,C6")]        // duplex halves 50 g to 25 g
        [InlineData("Germany", Grammage.G80, 6, false, "Automatic,C4")]
        [InlineData("Germany", Grammage.G80, 101, false, "")]
        public void SuitableEnvelopesFollowContentWeight(string Country, Grammage Paper, long Pages, bool Duplex, string Expected)
        {
            IFeatures Features = Country == "Spain" ? (IFeatures)new FeaturesSpain() : new FeaturesGermany();

            Assert.Equal(Expected, string.Join(",", Features.GetSuitableEnvelopes(Paper, Pages, Duplex)));
        }

        [Fact]
        public void IntersectionKeepsCommonOptions()
        {
            var Result = Features.IntersectWithPreference(new FeaturesSpain(), new FeaturesGermany(), out var Issues);

            Assert.Empty(Issues);
            Assert.False(Result.IsBWEnabled);
            Assert.True(Result.IsColorEnabled && Result.IsSimplexEnabled && Result.IsDuplexEnabled);
            Assert.True(Result.ShowAdditionalSettings);
            Assert.True(Result.IsEnvelopeEnabled(Envelope.C6));
            Assert.False(Result.IsEnvelopeEnabled(Envelope.DL));
            Assert.True(Result.IsGrammageEnabled(Grammage.G80));
            Assert.False(Result.IsGrammageEnabled(Grammage.G120));
            Assert.True(Result.IsCertifiedEnabled(Certified.STANDARD));
            Assert.False(Result.IsCertifiedEnabled(Certified.THROW_IN));
            // Sizing comes from the primary (Spain): SEALED for two pages.
            Assert.Contains(Envelope.SEALED, Result.GetSuitableEnvelopes(Grammage.G80, 2, false));
        }

        [Fact]
        public void IntersectionFallsBackToPrimaryWithIssueWhenNothingIsCommon()
        {
            // Germany is colour only; the other side offers only black-and-white, no print side,
            // DL, G100 and no certified option.
            var Other = new FeaturesBuilder(true, false, false, false, false,
                g => g == Grammage.G100, e => e == Envelope.DL, c => false, new FeaturesSpain().GetSuitableEnvelopes);

            var Result = Features.IntersectWithPreference(new FeaturesGermany(), Other, out var Issues);

            Assert.Equal(5, Issues.Count);
            Assert.False(Result.IsBWEnabled);
            Assert.True(Result.IsColorEnabled);
            Assert.True(Result.IsSimplexEnabled && Result.IsDuplexEnabled);
            Assert.True(Result.IsEnvelopeEnabled(Envelope.C4));
            Assert.False(Result.IsEnvelopeEnabled(Envelope.DL));
            Assert.True(Result.IsGrammageEnabled(Grammage.G80));
            Assert.False(Result.IsGrammageEnabled(Grammage.G100));
            Assert.True(Result.IsCertifiedEnabled(Certified.THROW_IN));
        }

        [Fact]
        public void BestEnvelopeIsSmallestListedRealEnvelope()
        {
            Assert.Equal(Envelope.C6, GetBestEnvelope(new[] { Envelope.Automatic, Envelope.SEALED, Envelope.C4, Envelope.C6, Envelope.C5 }));
            Assert.Equal(Envelope.C4, GetBestEnvelope(new[] { Envelope.None, Envelope.C4 }));
            Assert.Equal(Envelope.None, GetBestEnvelope(new[] { Envelope.Automatic, Envelope.SEALED }));
            Assert.Equal(Envelope.None, GetBestEnvelope(new List<Envelope>()));
        }
    }
}
