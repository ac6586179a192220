/*
 * Backs a quick-view popup bound to a single Job object, plus converters that bold one of two
 * labels from an ASAP flag. The mouse-down handler marks clicks inside the popup as handled unless
 * they come from a check box, so handlers further along the route that skip handled events do not
 * see them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Alvavex.Wrappers;
using FairbrieftClient.Utils;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Interaction logic for ShipSettingsQuickView.xaml
    /// </summary>
    public partial class ShipSettingsQuickView
    {
        public ShipSettingsQuickView()
        {
            InitializeComponent();
        }

        #region Data Properties

        [Bindable(true)]
        public static readonly DependencyProperty JobProperty =
            DependencyProperty.Register("Job", typeof(JobData), typeof(ShipSettingsQuickView));

        public JobData Job
        {
            get { return (JobData)GetValue(JobProperty); }
            set { SetValue(JobProperty, value); }
        }

        #endregion

        /// <summary>
        /// Marks the event handled for every sender except a CheckBox. The test is on the element
        /// the handler is attached to, not on e.OriginalSource.
        /// </summary>
        private void Popup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is CheckBox))
            {        
                e.Handled = true;
            }
        }
    }

    public class IsAsapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Only a boxed true gives Bold; false, null or a non-bool value gives Regular.
            bool? isAsap = value as bool?;
            return (isAsap.HasValue && isAsap.Value == true) ? FontWeights.Bold : FontWeights.Regular;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IsAsapInvertedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // The inverse for the other label: false gives Bold and true gives Regular. A missing
            // value also gives Regular, so in that case neither label is bold.
            bool? isAsap = value as bool?;
            if (!isAsap.HasValue)
                return FontWeights.Regular;
            return (isAsap.Value == true) ? FontWeights.Regular : FontWeights.Bold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
