using Alvavex.Wrappers;
using System;
using System.Windows;
using System.Windows.Data;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Shows the additional services only if the features allow them
    /// </summary>
    public class AdditionalServicesConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-IFeatures value collapses the additional services.
        /// </summary>
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            IFeatures features = value as IFeatures;
            return (features != null && features.ShowAdditionalSettings) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Returns the size group name for the additional services, empty if they are not shown
    /// </summary>
    public class AdditionalServicesSizeGroupConverter : IValueConverter
    {
        /// <summary>
        /// Uses the same condition as AdditionalServicesConverter. It returns the group name "A"
        /// only when the services are shown, otherwise an empty string, so the two converters must
        /// change together.
        /// </summary>
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            IFeatures features = value as IFeatures;
            return (features != null && features.ShowAdditionalSettings) ? "A" : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
