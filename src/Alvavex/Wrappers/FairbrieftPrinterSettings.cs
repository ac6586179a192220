namespace Alvavex.Wrappers
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Localization = FairbrieftClient.UI.Localization;

    /// <summary>
    /// The print and shipping options of a letter. EnabledInSpain and EnabledInGermany mark the
    /// members each channel offers; the descriptions are the texts shown for them.
    /// </summary>
    public static class FairbrieftPrinterSettings
    {
        public enum Envelope
        {
            None,
            [EnabledInSpain, EnabledInGermany, Localization.Description("EnvelopeSettingsAutomatic")]
            Automatic,
            [EnabledInSpain, EnabledInGermany, Localization.Description("EnvelopeSettingsC4")]
            C4,
            [EnabledInSpain, Localization.Description("EnvelopeSettingsC5")]
            C5,
            [EnabledInSpain, EnabledInGermany, Localization.Description("EnvelopeSettingsC6")]
            C6,
            [EnabledInSpain, Localization.Description("EnvelopeSettingsAmericano")]
            DL,
            [EnabledInSpain, Localization.Description("EnvelopeSettingsSealed")]
            SEALED
        }

        public enum Grammage
        {
            [EnabledInSpain, EnabledInGermany, Localization.Description("GrammageSettingsG80")]
            G80,
            [EnabledInSpain, Localization.Description("GrammageSettingsG90")]
            G90,
            [Description("100 g/m²")]
            G100,
            [EnabledInSpain, Localization.Description("GrammageSettingsG120")]
            G120,
            [Description("140 g/m²")]
            G140,
            [Description("160 g/m²")]
            G160
        }

        public enum Certified
        {
            [EnabledInSpain, EnabledInGermany]
            NONE,
            [EnabledInGermany]
            THROW_IN,
            [EnabledInSpain, EnabledInGermany]
            STANDARD
        }

        public enum Priority
        {
            STANDARD,
            WITHIN_24H
        }

        public enum ReceiptNotification
        {
            NONE,
            PAPER,
            DIGITAL,
            BOTH
        }

        /// <summary>
        /// The servers offered in the settings; CUSTOM stands for any other address.
        /// </summary>
        public enum KnownServers
        {
            [Description("fairBrieft Deutschland")]
            FB_DE,
            [Description("fairBrieft España")]
            FB_ES,
            [Description("fairBrieft DATEV")]
            FB_DATEV,
            [Localization.Description("KnownServersCustom")]
            CUSTOM
        }

        /// <summary>
        /// The hosts of the known servers. A server address is accepted when its host ends with
        /// one of them.
        /// </summary>
        public static readonly string[] AllowedDomains = { "letter-backend.example", "letter-es.example" };

        /// <summary>
        /// Weight in grams of one A4 sheet: an A4 sheet is 1/16 m², so G80 gives 5.
        /// </summary>
        public static double GetPaperWeight(Grammage Grammage)
        {
            int GramsPerSquareMetre = 80;
            switch (Grammage)
            {
                case Grammage.G90: GramsPerSquareMetre = 90; break;
                case Grammage.G100: GramsPerSquareMetre = 100; break;
                case Grammage.G120: GramsPerSquareMetre = 120; break;
                case Grammage.G140: GramsPerSquareMetre = 140; break;
                case Grammage.G160: GramsPerSquareMetre = 160; break;
            }
            return GramsPerSquareMetre * 0.0625;
        }

        /// <summary>
        /// The most content in grams the envelope takes. None and Automatic are no envelope size
        /// and give 0.
        /// </summary>
        public static double GetEnvelopeContentMaxWeigth(Envelope Envelope)
        {
            switch (Envelope)
            {
                case Envelope.SEALED: return 10;
                case Envelope.DL: return 20;
                case Envelope.C6: return 25;
                case Envelope.C5: return 50;
                case Envelope.C4: return 500;
                default: return 0;
            }
        }

        /// <summary>
        /// The smallest listed envelope, leaving out Automatic and SEALED; None when no other
        /// envelope is listed.
        /// </summary>
        public static Envelope GetBestEnvelope(IEnumerable<Envelope> Envelopes)
        {
            return Envelopes.Where(e => e != Envelope.None && e != Envelope.Automatic && e != Envelope.SEALED)
                .OrderBy(GetEnvelopeContentMaxWeigth).DefaultIfEmpty(Envelope.None).First();
        }
    }
}
