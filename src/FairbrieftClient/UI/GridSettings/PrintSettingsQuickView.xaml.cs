/*
 * Backs a compact view of one job's print settings, held in the bindable Job property, and defines
 * converters that map each setting to an icon path relative to the view. The color and duplex
 * flags each pick between two icons, while paper weight and envelope use a switch over their enum
 * values. Every converter falls back to the error icon for input it does not match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    public partial class PrintSettingsQuickView
    {
        public PrintSettingsQuickView()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty JobProperty = DependencyProperty.Register("Job", typeof(JobData), typeof(PrintSettingsQuickView));
        public JobData Job
        {
            get
            {
                return (JobData)GetValue(JobProperty);
            }
            set
            {
                SetValue(JobProperty, value);
            }
        }

        /// <summary>
        /// Handling the mouse-down here stops it from bubbling out of the popup to its containers.
        /// </summary>
        private void Popup_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }

    /// COLOR

    public class ColorSettingConverter : IValueConverter
    {
        /// <summary>
        /// Builds the file name from the flag, so true gives ../Resources/print_color.png and false
        /// gives ../Resources/print_bw.png. A null or non-bool value gets the error icon.
        /// </summary>
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is bool)
            {
                bool Color = (bool)value;
                return "../Resources/print_" + (Color ? "color" : "bw") + ".png";
            }
            return "../Resources/error.png";
        }

        /// <summary>
        /// Conversion is one-way, so a two-way binding through any of these converters throws
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// DUPLEX

    public class DuplexSettingConverter : IValueConverter
    {
        /// <summary>
        /// Follows the same pattern as the color converter: true gives print_duplex.png, false
        /// gives print_simplex.png, and anything else gives the error icon.
        /// </summary>
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is bool)
            {
                bool Duplex = (bool)value;
                return "../Resources/print_" + (Duplex ? "duplex" : "simplex") + ".png";
            }
            return "../Resources/error.png";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// GRAMMAGE

    public class GrammageSettingConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is Grammage)
            {
                // Only G80 has its own icon. The heavier weights from G90 through G160 all share
                // the w120 icon, and any value outside these six members falls through to the
                // error icon.
                switch ((Grammage)value)
                {
                    case Grammage.G80:
                        return "../Resources/print_w80.png";
                    case Grammage.G90:
                        return "../Resources/print_w120.png";
                    case Grammage.G100:
                        return "../Resources/print_w120.png";
                    case Grammage.G120:
                        return "../Resources/print_w120.png";
                    case Grammage.G140:
                        return "../Resources/print_w120.png";
                    case Grammage.G160:
                        return "../Resources/print_w120.png";
                }
            }
            return "../Resources/error.png";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// ENVELOPE

    public class EnvelopeSettingConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is Envelope)
            {
                // None maps to the error icon, the same as an unknown value. C5, C6 and DL share
                // one icon, while Automatic, C4 and SEALED each have their own.
                switch ((Envelope)value)
                {
                    case Envelope.None:
                        return "../Resources/error.png";
                    case Envelope.Automatic:
                        return "../Resources/print_envauto.png";
                    case Envelope.C4:
                        return "../Resources/print_envc4.png";
                    case Envelope.C5:
                        return "../Resources/print_envc5c6.png";
                    case Envelope.C6:
                        return "../Resources/print_envc5c6.png";
                    case Envelope.DL:
                        return "../Resources/print_envc5c6.png";
                    case Envelope.SEALED:
                        return "../Resources/print_envtermosellado.png";
                }
            }
            return "../Resources/error.png";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
