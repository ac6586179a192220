/*
 * Contract for asking which print options are available: black-and-white or color, simplex or
 * duplex, grammage, envelope and certified choices, and envelopes that fit a given job.
 */
using System.Collections.Generic;

namespace Alvavex.Wrappers
{
    public interface IFeatures
    {
        bool IsBWEnabled { get; }

        bool IsColorEnabled { get; }
        bool IsSimplexEnabled { get; }
        bool IsDuplexEnabled { get; }

        bool ShowAdditionalSettings { get; }

        bool IsGrammageEnabled(FairbrieftPrinterSettings.Grammage Grammage);
        bool IsEnvelopeEnabled(FairbrieftPrinterSettings.Envelope Envelope);
        bool IsCertifiedEnabled(FairbrieftPrinterSettings.Certified Certified);

        /// <summary>
        /// Picks envelopes that suit the combined grammage, page count and duplex setting of a job.
        /// </summary>
        IEnumerable<FairbrieftPrinterSettings.Envelope> GetSuitableEnvelopes(FairbrieftPrinterSettings.Grammage Grammage, long PageCount, bool Duplex);
    }
}
