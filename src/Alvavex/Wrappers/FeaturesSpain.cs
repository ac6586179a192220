namespace Alvavex.Wrappers
{
    using System.Collections.Generic;

    /// <summary>
    /// The lists are cumulative: content light enough for a small envelope also fits every larger
    /// one. Automatic is always first. ListNone is for content too heavy for C4.
    /// </summary>
    public static class SuitableEnvelopeList
    {
        /// <summary>
        /// SEALED appears only here, and it is picked only for exactly two pages.
        /// </summary>
        public static readonly List<FairbrieftPrinterSettings.Envelope> ListSEALED = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4, FairbrieftPrinterSettings.Envelope.C5, FairbrieftPrinterSettings.Envelope.C6, FairbrieftPrinterSettings.Envelope.DL, FairbrieftPrinterSettings.Envelope.SEALED };
        public static readonly List<FairbrieftPrinterSettings.Envelope> ListDL = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4, FairbrieftPrinterSettings.Envelope.C5, FairbrieftPrinterSettings.Envelope.C6, FairbrieftPrinterSettings.Envelope.DL };
        public static readonly List<FairbrieftPrinterSettings.Envelope> ListC6 = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4, FairbrieftPrinterSettings.Envelope.C5, FairbrieftPrinterSettings.Envelope.C6 };
        public static readonly List<FairbrieftPrinterSettings.Envelope> ListC5 = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4, FairbrieftPrinterSettings.Envelope.C5 };
        public static readonly List<FairbrieftPrinterSettings.Envelope> ListC4 = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4 };
        /// <summary>
        /// These lists are shared static instances that may be returned directly, so changing a
        /// returned list changes it for all later calls.
        /// </summary>
        public static readonly List<FairbrieftPrinterSettings.Envelope> ListNone = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.None };
    }

    /// <summary>
    /// Spain offers black-and-white, colour, simplex and duplex, and shows additional settings. An
    /// envelope, grammage or certified value is allowed when its enum member carries
    /// EnabledInSpain.
    /// </summary>
    public class FeaturesSpain : IFeatures
    {
        public bool IsBWEnabled => true;
        public bool IsColorEnabled => true;
        public bool IsSimplexEnabled => true;
        public bool IsDuplexEnabled => true;
        public bool ShowAdditionalSettings => true;

        /// <summary>
        /// Filter for envelopes. Test a FairbrieftPrinterSettings.Envelope against this builder settings
        /// </summary>
        /// <param name="Envelope">the FairbrieftPrinterSettings.Envelope</param>
        /// <returns>is valid</returns>
        public bool IsEnvelopeEnabled(FairbrieftPrinterSettings.Envelope Envelope)
        {
            return Features.IsEnabled<EnabledInSpain>(Envelope);
        }
        /// <summary>
        /// Filter for grammage. Test a FairbrieftPrinterSettings.Grammage against this builder settings
        /// </summary>
        /// <param name="Grammage">the FairbrieftPrinterSettings.Grammage value to filter</param>
        /// <returns></returns>
        public bool IsGrammageEnabled(FairbrieftPrinterSettings.Grammage Grammage)
        {
            return Features.IsEnabled<EnabledInSpain>(Grammage);
        }
        /// <summary>
        /// Filter for certified. Test a FairbrieftPrinterSettings.Certified against this builder settings
        /// </summary>
        /// <param name="Certified">the FairbrieftPrinterSettings.Certified value to filter</param>
        /// <returns></returns>
        public bool IsCertifiedEnabled(FairbrieftPrinterSettings.Certified Certified)
        {
            return Features.IsEnabled<EnabledInSpain>(Certified);
        }
        /// <summary>
        /// Get the list of possible envelopes dependending on pages count
        /// </summary>
        /// <param name="PaperGrammage">Type of paper</param>
        /// <param name="PageCount">the count of pages of the job</param>
        /// <param name="Duplex">Is duplex filter</param>
        /// <returns></returns>
        public IEnumerable<FairbrieftPrinterSettings.Envelope> GetSuitableEnvelopes(FairbrieftPrinterSettings.Grammage PaperGrammage, long PageCount, bool Duplex)
        {
            // Envelopes that fit
            IEnumerable<FairbrieftPrinterSettings.Envelope> EnvelopeList;

            // Compute the weight of content
            double Weight = FairbrieftPrinterSettings.GetPaperWeight(PaperGrammage) * PageCount / (Duplex ? 2 : 1);

            // Retrieve the possible list of envelopes
            if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.SEALED) + 0.01 && PageCount == 2)
                EnvelopeList = SuitableEnvelopeList.ListSEALED;
            else if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.DL) + 0.01)
                EnvelopeList = SuitableEnvelopeList.ListDL;
            else if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.C6) + 0.01)
                EnvelopeList = SuitableEnvelopeList.ListC6;
            else if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.C5) + 0.01)
                EnvelopeList = SuitableEnvelopeList.ListC5;
            else if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.C4) + 0.01)
                EnvelopeList = SuitableEnvelopeList.ListC4;
            else
                EnvelopeList = SuitableEnvelopeList.ListNone;

            // Filter the envelopes according to child list preferences
            var EnvelopeResultList = new List<FairbrieftPrinterSettings.Envelope>();
            // Content weight is the paper weight times the page count, halved for duplex since two
            // pages share a sheet. A per-page weight of 5 with 10 duplex pages gives 5 * 10 / 2 =
            // 25. The first limit the weight fits under, with 0.01 of tolerance, picks the list.
            // Filtering keeps the list's order. The result can be empty when no member of the
            // chosen list carries EnabledInSpain.
            foreach (FairbrieftPrinterSettings.Envelope Envelope in EnvelopeList)
                if (IsEnvelopeEnabled(Envelope))
                    EnvelopeResultList.Add(Envelope);

            // For correct formatting purpose, if only Automatic is set in the list, we add Envelope.None
            if (EnvelopeResultList.Count == 1 && EnvelopeResultList[0] == FairbrieftPrinterSettings.Envelope.Automatic)
                return SuitableEnvelopeList.ListNone;
            
            // Return the final result
            return EnvelopeResultList;
        }
    }

    /// <summary>
    /// Germany offers no black-and-white and hides additional settings. Only C6 and C4 are sized
    /// here, and an Automatic-only result is returned as it is.
    /// </summary>
    public class FeaturesGermany : IFeatures
    {
        public bool IsBWEnabled => false;
        public bool IsColorEnabled => true;
        public bool IsSimplexEnabled => true;
        public bool IsDuplexEnabled => true;
        public bool ShowAdditionalSettings => false;

        /// <summary>
        /// Filter for envelopes. Test a FairbrieftPrinterSettings.Envelope against this builder settings
        /// </summary>
        /// <param name="Envelope">the FairbrieftPrinterSettings.Envelope</param>
        /// <returns>is valid</returns>
        public bool IsEnvelopeEnabled(FairbrieftPrinterSettings.Envelope Envelope)
        {
            return Features.IsEnabled<EnabledInGermany>(Envelope);
        }
        /// <summary>
        /// Filter for grammage. Test a FairbrieftPrinterSettings.Grammage against this builder settings
        /// </summary>
        /// <param name="Grammage">the FairbrieftPrinterSettings.Grammage value to filter</param>
        /// <returns></returns>
        public bool IsGrammageEnabled(FairbrieftPrinterSettings.Grammage Grammage)
        {
            return Features.IsEnabled<EnabledInGermany>(Grammage);
        }
        /// <summary>
        /// Filter for certified. Test a FairbrieftPrinterSettings.Certified against this builder settings
        /// </summary>
        /// <param name="Certified">the FairbrieftPrinterSettings.Certified value to filter</param>
        /// <returns></returns>
        public bool IsCertifiedEnabled(FairbrieftPrinterSettings.Certified Certified)
        {
            return Features.IsEnabled<EnabledInGermany>(Certified);
        }
        /// <summary>
        /// Get the list of possible envelopes dependending on pages count
        /// </summary>
        /// <param name="PageCount">the count of pages of the job</param>
        /// <returns></returns>
        public IEnumerable<FairbrieftPrinterSettings.Envelope> GetSuitableEnvelopes(FairbrieftPrinterSettings.Grammage PaperGrammage, long PageCount, bool Duplex)
        {
            // Envelopes that fit
            IEnumerable<FairbrieftPrinterSettings.Envelope> EnvelopeList;

            // Compute the weight of content
            double Weight = FairbrieftPrinterSettings.GetPaperWeight(PaperGrammage) * PageCount / (Duplex ? 2 : 1);

            // Retrieve the possible list of envelopes
            if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.C6) + 0.01)
                EnvelopeList = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4, FairbrieftPrinterSettings.Envelope.C6 };
            else if (Weight <= FairbrieftPrinterSettings.GetEnvelopeContentMaxWeigth(FairbrieftPrinterSettings.Envelope.C4) + 0.01)
                EnvelopeList = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.Automatic, FairbrieftPrinterSettings.Envelope.C4 };
            else
                EnvelopeList = new List<FairbrieftPrinterSettings.Envelope>() { FairbrieftPrinterSettings.Envelope.None };

            // Filter the envelopes according to child list preferences
            var EnvelopeResultList = new List<FairbrieftPrinterSettings.Envelope>();
            // Lists are built fresh on each call, so callers get their own copy. The None fallback
            // is also filtered, so content over the C4 limit gives an empty list unless None
            // carries EnabledInGermany.
            foreach (FairbrieftPrinterSettings.Envelope Envelope in EnvelopeList)
                if (IsEnvelopeEnabled(Envelope))
                    EnvelopeResultList.Add(Envelope);

            // Return the final result
            return EnvelopeResultList;
        }
    }
}
