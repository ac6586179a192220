/*
 * Turns the bound feature set into a visibility for one Certified option, which is passed as the
 * converter parameter.
 */
using Alvavex.Wrappers;
using System;
using System.Windows;
using System.Windows.Data;

using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Shows the Certified option given as parameter only if the features enable it
    /// </summary>
    public class CertifiedEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is IFeatures)
            {
                IFeatures features = (IFeatures)value;
                if (parameter is Certified)
                {
                    Certified Certified = (Certified)parameter;
                    // IsCertifiedEnabled alone decides here; for example, a feature set that
                    // rejects THROW_IN collapses the THROW_IN button.
                    return features.IsCertifiedEnabled(Certified) ? Visibility.Visible : Visibility.Collapsed;

                }
            }
            // Collapsed is the fallback when the value isn't an IFeatures or the parameter isn't a
            // Certified, so a missing feature set hides the option.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
