/*
 * Turns the duplex flag into a localized tooltip string for binding. It looks up one of two keys
 * through the shared localization manager on each conversion, so the text comes from whatever
 * language the manager holds when the binding refreshes.
 */
using System;
using FairbrieftClient.UI.Localization;

namespace FairbrieftClient.UI.GridSettings
{
    public class DuplexTipConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Non-bool input, including null, yields null instead of a string.
            if (value is bool)
            {
                bool IsDuplex = (bool)value;
                if (!IsDuplex)
                {
                    return Manager.Instance.GetLocalizedString("DuplexSettingsSimplex");
                }
                return Manager.Instance.GetLocalizedString("DuplexSettingsDuplex");
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
