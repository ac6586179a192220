/*
 * Picks a bold font weight for the option button whose Certified parameter equals the bound
 * Certified value, so the current choice stands out.
 */
using System;
using System.Windows.Data;

using static Alvavex.Wrappers.FairbrieftPrinterSettings;


using System.Windows;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Converts Certified objects into FontWeight (bold) for the button selected
    /// </summary>
    public class CertifiedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is Certified && parameter is Certified)
            {
                return (((Certified)value) == ((Certified)parameter)) ? FontWeights.Bold : FontWeights.Regular;
            }
            // Reached when the value or the parameter is not a Certified, null included, so the
            // weight stays regular.
            return FontWeights.Regular;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
