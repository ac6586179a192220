/*
 * Backs a tile that chooses between simplex and duplex: a mouse-up on either choice writes the
 * bindable IsDuplex flag, and converters turn that flag into bold or regular label weights.
 * SimplexEnabled, DuplexEnabled and Envelope are exposed for binding from outside.
 * SimplexEnabledConverter maps an envelope value to whether the simplex choice is available. All
 * converters here are one-way, and their ConvertBack throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alvavex.Wrappers;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Interaction logic for DuplexSettingsTile.xaml
    /// </summary>
    public partial class DuplexSettingsTile
    {
        public DuplexSettingsTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false, so a tile with nothing bound starts on the simplex choice.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty IsDuplexProperty = DependencyProperty.Register("IsDuplex",
                            typeof(bool),
                            typeof(DuplexSettingsTile),
                            new UIPropertyMetadata(false)
                            );
        public bool IsDuplex
        {
            get { return (bool)GetValue(IsDuplexProperty); }
            set { SetValue(IsDuplexProperty, value); }

        }

        /// <summary>
        /// Defaults to true, as does DuplexEnabledProperty, so both choices are enabled until a
        /// binding says otherwise.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty SimplexEnabledProperty = DependencyProperty.Register("SimplexEnabled",
                            typeof(bool),
                            typeof(DuplexSettingsTile),
                            new UIPropertyMetadata(true)
                            );
        public bool SimplexEnabled
        {
            get { return (bool)GetValue(SimplexEnabledProperty); }
            set { SetValue(SimplexEnabledProperty, value); }

        }

        [Bindable(true)]
        public static readonly DependencyProperty DuplexEnabledProperty = DependencyProperty.Register("DuplexEnabled",
                            typeof(bool),
                            typeof(DuplexSettingsTile),
                            new UIPropertyMetadata(true)
                            );
        public bool DuplexEnabled
        {
            get { return (bool)GetValue(DuplexEnabledProperty); }
            set { SetValue(DuplexEnabledProperty, value); }

        }

        /// <summary>
        /// Registered without metadata, so an unbound tile reports the enum's default value.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty EnvelopeProperty = DependencyProperty.Register("Envelope",
                            typeof(FairbrieftPrinterSettings.Envelope),
                            typeof(DuplexSettingsTile));

        public FairbrieftPrinterSettings.Envelope Envelope
        {
            get { return (FairbrieftPrinterSettings.Envelope)GetValue(EnvelopeProperty); }
            set { SetValue(EnvelopeProperty, value); }
        }

        /// <summary>
        /// Each mouse-up handler writes IsDuplex directly, so the choice flows out through the
        /// dependency property and any binding on it rather than through a command.
        /// </summary>
        private void SimplexMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsDuplex = false;
        }

        private void DuplexMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsDuplex = true;
        }
    }

    public class IsDuplexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // The as-cast yields null for a missing or non-bool value, which falls to Regular;
            // only a boxed true gives Bold.
            bool? isDuplex = value as bool?;
            return (isDuplex.HasValue && isDuplex.Value == true) ? FontWeights.Bold : FontWeights.Regular;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IsDuplexInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Mirror of IsDuplexConverter for the other label: false gives Bold and true gives
            // Regular. A null or non-bool value also gives Regular, so in that case neither label
            // is bold.
            bool? isDuplex = value as bool?;
            if (!isDuplex.HasValue)
                return FontWeights.Regular;
            return (isDuplex.Value == true) ? FontWeights.Regular : FontWeights.Bold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class SimplexEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Returns false only when the value is SEALED. Any other envelope, a null or a
            // non-envelope value returns true, which leaves the simplex choice enabled.
            FairbrieftPrinterSettings.Envelope? env = value as FairbrieftPrinterSettings.Envelope?;
            if (env.HasValue)
            {
                return env != FairbrieftPrinterSettings.Envelope.SEALED;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
