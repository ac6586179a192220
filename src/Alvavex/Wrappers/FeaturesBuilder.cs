/*
 * Holds a fixed IFeatures answer. The five flags are set once in the constructor, and each
 * per-value query and the envelope suggestion forward to a function passed in.
 * IntersectWithPreference supplies these functions from its captured intersection lists.
 */
namespace Alvavex.Wrappers
{
    using System;
    using System.Collections.Generic;

    public class FeaturesBuilder : IFeatures
    {
        public bool IsBWEnabled { get; }
        public bool IsColorEnabled { get; }
        public bool IsSimplexEnabled { get; }
        public bool IsDuplexEnabled { get; }
        public bool ShowAdditionalSettings { get; }

        /// <summary>
        /// Each delegate runs on every query, so any IFeatures object it calls into is consulted
        /// each time rather than once at construction.
        /// </summary>
        readonly Func<FairbrieftPrinterSettings.Grammage, long, bool, IEnumerable<FairbrieftPrinterSettings.Envelope>> SuitableEnvelopes;
        readonly Func<FairbrieftPrinterSettings.Envelope, bool> EnvelopeEnabled;
        readonly Func<FairbrieftPrinterSettings.Grammage, bool> GrammageEnabled;
        readonly Func<FairbrieftPrinterSettings.Certified, bool> CertifiedEnabled;

        public FeaturesBuilder(bool BW, bool Color, bool Simplex, bool Duplex, bool ShowAdditionalSettings, Func<FairbrieftPrinterSettings.Grammage, bool> GrammageEnabled, Func<FairbrieftPrinterSettings.Envelope, bool> EnvelopeEnabled, Func<FairbrieftPrinterSettings.Certified, bool> CertifiedEnabled, Func<FairbrieftPrinterSettings.Grammage, long, bool, IEnumerable<FairbrieftPrinterSettings.Envelope>> SuitableEnvelopes)
        {
            IsBWEnabled = BW;
            IsColorEnabled = Color;
            IsSimplexEnabled = Simplex;
            IsDuplexEnabled = Duplex;
            this.ShowAdditionalSettings = ShowAdditionalSettings;
            this.SuitableEnvelopes = SuitableEnvelopes;
            this.GrammageEnabled = GrammageEnabled;
            this.EnvelopeEnabled = EnvelopeEnabled;
            this.CertifiedEnabled = CertifiedEnabled;
        }

        /// <summary>
        /// The returned envelopes are not checked against IsEnvelopeEnabled here; whatever the
        /// supplied function yields is passed through unchanged.
        /// </summary>
        public IEnumerable<FairbrieftPrinterSettings.Envelope> GetSuitableEnvelopes(FairbrieftPrinterSettings.Grammage Grammage, long PageCount, bool Duplex)
        {
            return SuitableEnvelopes(Grammage, PageCount, Duplex);
        }

        public bool IsEnvelopeEnabled(FairbrieftPrinterSettings.Envelope Envelope)
        {
            return EnvelopeEnabled(Envelope);
        }

        public bool IsGrammageEnabled(FairbrieftPrinterSettings.Grammage Grammage)
        {
            return GrammageEnabled(Grammage);
        }

        public bool IsCertifiedEnabled(FairbrieftPrinterSettings.Certified Certified)
        {
            return CertifiedEnabled(Certified);
        }
    }
}
