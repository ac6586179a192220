/*
 * Works out which printing options are offered. IsEnabled reports whether a named enum member
 * carries a given marker attribute. FeaturesSpain and FeaturesGermany use this with EnabledInSpain
 * and EnabledInGermany as per-country allow lists. IntersectWithPreference merges two IFeatures
 * into a FeaturesBuilder, keeping for each option group what both sides allow. When the
 * intersection for a group is empty, it falls back to Primary's choices and adds a message to
 * Issues.
 */
namespace Alvavex.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public static class Features
    {
        public static bool IsEnabled<T>(Enum Entry)
        {
            // An enum value that is not a defined member renders as digits, so GetMember finds no
            // member and the result is false.
            MemberInfo[] Info = Entry.GetType().GetMember(Entry.ToString());
            if (Info.Length == 0)
                return false;
            return Info[0].GetCustomAttributes(typeof(T), false).Length > 0;
        }

        public static IFeatures IntersectWithPreference(IFeatures Primary, IFeatures Secondary, out IList<string> Issues)
        {
            Issues = new List<string>();

            // Example: if Primary allows BW and color and Secondary allows only color, only color
            // survives. If Primary allowed only color and Secondary only BW, both would be false,
            // so Primary's values are used instead.
            bool BW = Primary.IsBWEnabled && Secondary.IsBWEnabled;
            bool Color = Primary.IsColorEnabled && Secondary.IsColorEnabled;
            if (!BW && !Color)
            {
                BW = Primary.IsBWEnabled;
                Color = Primary.IsColorEnabled;
                Issues.Add("There is no color option compatible");
            }
            bool Simplex = Primary.IsSimplexEnabled && Secondary.IsSimplexEnabled;
            bool Duplex = Primary.IsDuplexEnabled && Secondary.IsDuplexEnabled;
            if (!Simplex && !Duplex)
            {
                Simplex = Primary.IsSimplexEnabled;
                Duplex = Primary.IsDuplexEnabled;
                Issues.Add("There is no duplex option compatible");
            }
            var ValidEnvelopes = new List<FairbrieftPrinterSettings.Envelope>();
            foreach (FairbrieftPrinterSettings.Envelope Envelope in Enum.GetValues(typeof(FairbrieftPrinterSettings.Envelope)))
            {
                if (Primary.IsEnvelopeEnabled(Envelope) && Secondary.IsEnvelopeEnabled(Envelope))
                    ValidEnvelopes.Add(Envelope);
            }
            Func<FairbrieftPrinterSettings.Envelope, bool> EnvelopeEnabled;
            if (ValidEnvelopes.Count == 0)
            {
                // Falling back to the Primary check means the result offers Primary's envelopes
                // rather than none.
                EnvelopeEnabled = e => Primary.IsEnvelopeEnabled(e);
                Issues.Add("There is no envelope option compatible");
            }
            else
            {
                // This tests membership in the intersection list captured above; the list is built
                // once here, not on every call.
                EnvelopeEnabled = e => { foreach (var v in ValidEnvelopes) if (e == v) return true; return false; };
            }

            var ValidGrammages = new List<FairbrieftPrinterSettings.Grammage>();
            foreach (FairbrieftPrinterSettings.Grammage Grammage in Enum.GetValues(typeof(FairbrieftPrinterSettings.Grammage)))
            {
                if (Primary.IsGrammageEnabled(Grammage) && Secondary.IsGrammageEnabled(Grammage))
                    ValidGrammages.Add(Grammage);
            }
            Func<FairbrieftPrinterSettings.Grammage, bool> GrammageEnabled;
            if (ValidGrammages.Count == 0)
            {
                GrammageEnabled = g => Primary.IsGrammageEnabled(g);
                Issues.Add("There is no grammage option compatible");
            }
            else
            {
                GrammageEnabled = g => { foreach (var v in ValidGrammages) if (g == v) return true; return false; };
            }

            var ValidCertifieds = new List<FairbrieftPrinterSettings.Certified>();
            foreach (FairbrieftPrinterSettings.Certified Certified in Enum.GetValues(typeof(FairbrieftPrinterSettings.Certified)))
                if (Primary.IsCertifiedEnabled(Certified) && Secondary.IsCertifiedEnabled(Certified))
                    ValidCertifieds.Add(Certified);
            Func<FairbrieftPrinterSettings.Certified, bool> CertifiedEnabled;
            if (ValidCertifieds.Count == 0)
            {
                CertifiedEnabled = c => Primary.IsCertifiedEnabled(c);
                Issues.Add("There is no certified option compatible");
            }
            else
            {
                CertifiedEnabled = c => { foreach (var v in ValidCertifieds) if (c == v) return true; return false; };
            }

            // Additional settings show if either side wants them. Envelope suggestions come from
            // Primary alone and are not intersected with EnvelopeEnabled.
            return new FeaturesBuilder(BW, Color, Simplex, Duplex, Primary.ShowAdditionalSettings || Secondary.ShowAdditionalSettings, GrammageEnabled, EnvelopeEnabled, CertifiedEnabled, Primary.GetSuitableEnvelopes);
        }
    }
    /// <summary>
    /// Marker attributes with no members; only their presence on an enum member matters to
    /// IsEnabled.
    /// </summary>
    public class EnabledInSpain : Attribute { }
    public class EnabledInGermany : Attribute { }

}
