/*
 * Backs a tile that lets the user pick color or black-and-white printing, exposing the choice as
 * the bindable IsColor flag plus two enable flags that default to true. Mouse-up handlers on the
 * two options write IsColor directly, so any binding to it carries the choice out. The two
 * converters turn IsColor into font weights, so the selected option's label is bold and the other
 * is regular.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Alvavex.Wrappers;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;
namespace FairbrieftClient.UI.GridSettings
{
    public partial class ColorSettingsTile
    {
        /// <summary>
        /// Defaults to false, so a tile with no binding starts on black-and-white.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty IsColorProperty = DependencyProperty.Register("IsColor", typeof(bool), typeof(ColorSettingsTile), new UIPropertyMetadata(false));
        public bool IsColor
        {
            get
            {
                return (bool)GetValue(IsColorProperty);
            }
            set
            {
                SetValue(IsColorProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true. Like BWEnabled, it is only stored here for the markup to bind against.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty ColorEnabledProperty = DependencyProperty.Register("ColorEnabled", typeof(bool), typeof(ColorSettingsTile), new UIPropertyMetadata(true));
        public bool ColorEnabled
        {
            get
            {
                return (bool)GetValue(ColorEnabledProperty);
            }
            set
            {
                SetValue(ColorEnabledProperty, value);
            }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty BWEnabledProperty = DependencyProperty.Register("BWEnabled", typeof(bool), typeof(ColorSettingsTile), new UIPropertyMetadata(true));
        public bool BWEnabled
        {
            get
            {
                return (bool)GetValue(BWEnabledProperty);
            }
            set
            {
                SetValue(BWEnabledProperty, value);
            }
        }

        public ColorSettingsTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks color, and the value flows out through whatever binding targets IsColor.
        /// </summary>
        private void ColorMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsColor = true;
        }

        /// <summary>
        /// Picks black-and-white by clearing IsColor.
        /// </summary>
        private void BWMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsColor = false;
        }
    }

    public class IsColorConverter : IValueConverter
    {
        /// <summary>
        /// Gives bold when IsColor is true, so the color label stands out. Any non-bool input, such
        /// as an unset value, falls back to regular.
        /// </summary>
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is bool)
            {
                bool IsColor = (bool)value;
                return IsColor ? FontWeights.Bold : FontWeights.Regular;
            }
            return FontWeights.Regular;
        }

        /// <summary>
        /// Conversion is one-way only, and a two-way binding through it throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    public class IsColorInverseConverter : IValueConverter
    {
        /// <summary>
        /// Mirror of IsColorConverter for the black-and-white label: false gives bold and true
        /// gives regular. Non-bool input still gives regular rather than bold.
        /// </summary>
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is bool)
            {
                bool IsColor = (bool)value;
                return IsColor ? FontWeights.Regular : FontWeights.Bold;
            }
            return FontWeights.Regular;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
