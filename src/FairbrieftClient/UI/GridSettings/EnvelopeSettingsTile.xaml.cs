/*
 * Backs a tile listing envelope choices, where each choice is a panel whose Tag holds its envelope
 * value; a mouse-up on a panel copies that Tag into the bindable Envelope property. Three one-way
 * converters drive each panel from the same inputs. EnvelopeConverter bolds the panel whose
 * parameter equals the current Envelope, EnvelopeVisibilityConverter shows it only when Features
 * enables that envelope, and EnvelopeEnabledConverter reports whether it is in AvailableEnvelopes.
 * Each converter expects its parameter to be a boxed envelope value, not a string.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alvavex.Wrappers;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Interaction logic for EnvelopeSettingsTile.xaml
    /// </summary>
    public partial class EnvelopeSettingsTile
    {
        public EnvelopeSettingsTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so until it is set it holds the enum's default value, and
        /// EnvelopeConverter bolds whichever panel carries that value.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty EnvelopeProperty = DependencyProperty.Register("Envelope",
                            typeof(FairbrieftPrinterSettings.Envelope),
                            typeof(EnvelopeSettingsTile));

        public FairbrieftPrinterSettings.Envelope Envelope
        {
            get { return (FairbrieftPrinterSettings.Envelope)GetValue(EnvelopeProperty); }
            set { SetValue(EnvelopeProperty, value); }
        }

        /// <summary>
        /// Holds the envelopes that may be chosen. EnvelopeEnabledConverter reads it through
        /// Contains, so a null collection makes that converter return false for every envelope.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty AvailableEnvelopesProperty = DependencyProperty.Register("AvailableEnvelopes",
                            typeof(ObservableCollection<FairbrieftPrinterSettings.Envelope>),
                            typeof(EnvelopeSettingsTile));

        public ObservableCollection<FairbrieftPrinterSettings.Envelope> AvailableEnvelopes
        {
            get { return (ObservableCollection<FairbrieftPrinterSettings.Envelope>)GetValue(AvailableEnvelopesProperty); }
            set { SetValue(AvailableEnvelopesProperty, value); }
        }

        [Bindable(true)]
        public static readonly DependencyProperty FeaturesProperty = DependencyProperty.Register("Features",
                            typeof(IFeatures),
                            typeof(EnvelopeSettingsTile));
        public IFeatures Features
        {
            get { return (IFeatures)GetValue(FeaturesProperty); }
            set { SetValue(FeaturesProperty, value); }
        }

        /// <summary>
        /// Ignores clicks from senders that are not panels, or whose Tag is not an envelope value,
        /// and leaves Envelope unchanged. A Tag holding a string is not converted.
        /// </summary>
        private void PanelMouseUp(object sender, MouseButtonEventArgs e)
        {
            var panel = sender as Panel;
            if (panel != null)
            {
                var envelope = panel.Tag as FairbrieftPrinterSettings.Envelope?;
                if (envelope.HasValue)
                {
                    Envelope = envelope.Value;
                }
            }
        }
    }

    public class EnvelopeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            FairbrieftPrinterSettings.Envelope? envelope = value as FairbrieftPrinterSettings.Envelope?;
            // A ConverterParameter written as plain text in XAML arrives as a string, so this cast
            // gives null and the result is Regular. The parameter must be an actual enum value for
            // a match to show Bold.
            FairbrieftPrinterSettings.Envelope? env2 = parameter as FairbrieftPrinterSettings.Envelope?;
            if (envelope.HasValue && env2.HasValue)
            {
                if (envelope == env2)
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

    public class EnvelopeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            // Collapsed is the fallback for a null Features, a non-envelope parameter or a
            // disabled envelope, so a panel stays hidden until Features is supplied.
            IFeatures features = value as IFeatures;
            if (features != null)
            {
                FairbrieftPrinterSettings.Envelope? env = parameter as FairbrieftPrinterSettings.Envelope?;
                if (env.HasValue)
                {
                    if (features.IsEnvelopeEnabled(env.Value))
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

    public class EnvelopeEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object parameter = null, System.Globalization.CultureInfo culture = null)
        {
            // The bound value is the collection reference, so this runs when AvailableEnvelopes is
            // replaced. Adding or removing items in the same collection does not by itself re-run
            // the conversion.
            ObservableCollection<FairbrieftPrinterSettings.Envelope> values = value as ObservableCollection<FairbrieftPrinterSettings.Envelope>;
            if (values != null)
            {
                FairbrieftPrinterSettings.Envelope? env = parameter as FairbrieftPrinterSettings.Envelope?;
                if (env.HasValue)
                {
                    return values.Contains(env.Value);
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
