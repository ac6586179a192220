/*
 * Holds one-way converters for grammage choices. GrammageConverter bolds the choice whose
 * parameter equals the current grammage, and GrammageEnabledConverter shows a choice only when the
 * bound features object enables it. Both need a boxed grammage as the converter parameter; any
 * other parameter yields Regular or Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Alvavex.Wrappers;

namespace FairbrieftClient.UI.GridSettings
{
    public class GrammageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            FairbrieftPrinterSettings.Grammage? grammage = value as FairbrieftPrinterSettings.Grammage?;
            FairbrieftPrinterSettings.Grammage? grm2 = parameter as FairbrieftPrinterSettings.Grammage?;
            // Bold needs both value and parameter to be grammage values and to be equal; a
            // mismatch or a missing side gives Regular.
            if (grammage.HasValue && grm2.HasValue)
            {
                if (grammage == grm2)
                    return FontWeights.Bold;
                else
                    return FontWeights.Regular;
            }
            return FontWeights.Regular;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    
    public class GrammageEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            // Returns a Visibility rather than a bool. It is Visible only when features is
            // non-null and reports the grammage enabled, and Collapsed in every other case.
            IFeatures features = value as IFeatures;
            if (features != null)
            {
                FairbrieftPrinterSettings.Grammage? grammage = parameter as FairbrieftPrinterSettings.Grammage?;
                if (grammage.HasValue)
                {
                    if (features.IsGrammageEnabled(grammage.Value))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
