/*
 * Backs a settings grid that exposes the shipping choices as bindable properties and reads feature
 * flags from the shared settings instance. Its converters turn values into display text and
 * visibility. PrintDateTipConverter shows a localized ASAP label for dates close to today and a
 * short date otherwise, ShipTypeTipConverter maps certified types to localized labels, and
 * SourceNotNullConverter hides elements that have no image. All are one-way, with ConvertBack
 * throwing NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Alvavex.Wrappers;
using FairbrieftClient.UI.Localization;

namespace FairbrieftClient.UI.GridSettings
{
    /// <summary>
    /// Interaction logic for ShipSettingsGrid.xaml
    /// </summary>
    public partial class ShipSettingsGrid
    {
        public ShipSettingsGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to true. The other properties here are registered without metadata and start at
        /// their type's default, such as 0 for DeliveryAttempts.
        /// </summary>
        public static readonly DependencyProperty UseBorderProperty =
            DependencyProperty.Register("UseBorder", typeof(bool), typeof(ShipSettingsGrid), new PropertyMetadata(true));

        [Bindable(true)]
        public bool UseBorder
        {
            get { return (bool)GetValue(UseBorderProperty); }
            set { SetValue(UseBorderProperty, value); }
        }

        /// <summary>
        /// Unlike the date tile's Date, this has no metadata, so until it is bound it holds
        /// default(DateTime), which is DateTime.MinValue, and PrintDateTipConverter passes that
        /// value to IsDayClose.
        /// </summary>
        [Bindable(true)]
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(ShipSettingsGrid));
        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        [Bindable(true)]
        public static readonly DependencyProperty CertifiedProperty = DependencyProperty.Register("Certified", typeof(FairbrieftPrinterSettings.Certified), typeof(ShipSettingsGrid));
        public FairbrieftPrinterSettings.Certified Certified
        {
            get { return (FairbrieftPrinterSettings.Certified)GetValue(CertifiedProperty); }
            set { SetValue(CertifiedProperty, value); }
        }

        [Bindable(true)]
        public static readonly DependencyProperty PriorityProperty = DependencyProperty.Register("Priority", typeof(FairbrieftPrinterSettings.Priority), typeof(ShipSettingsGrid));
        public FairbrieftPrinterSettings.Priority Priority
        {
            get { return (FairbrieftPrinterSettings.Priority)GetValue(PriorityProperty); }
            set { SetValue(PriorityProperty, value); }
        }

        [Bindable(true)]
        public static readonly DependencyProperty ReceiptNotificationProperty = DependencyProperty.Register("ReceiptNotification", typeof(FairbrieftPrinterSettings.ReceiptNotification), typeof(ShipSettingsGrid));
        public FairbrieftPrinterSettings.ReceiptNotification ReceiptNotification
        {
            get { return (FairbrieftPrinterSettings.ReceiptNotification)GetValue(ReceiptNotificationProperty); }
            set { SetValue(ReceiptNotificationProperty, value); }
        }

        [Bindable(true)]
        public static readonly DependencyProperty DeliveryAttemptsProperty = DependencyProperty.Register("DeliveryAttempts", typeof(int), typeof(ShipSettingsGrid));
        public int DeliveryAttempts
        {
            get { return (int)GetValue(DeliveryAttemptsProperty); }
            set { SetValue(DeliveryAttemptsProperty, value); }
        }

        /// <summary>
        /// Read from the settings singleton on every get, with no change notification, so a binding
        /// keeps whatever it read when it last evaluated.
        /// </summary>
        public IFeatures Features
        {
            get
            {
                return SettingsManager.Instance.Settings.Features;
            }
        }
    }

    public class SourceNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Visible only for an ImageSource; null or any other type, such as a path string,
            // gives Collapsed.
            return (value is ImageSource) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class PrintDateTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // A null or non-DateTime value gives null.
            DateTime? originalDate = value as DateTime?;
            if (originalDate.HasValue)
            {
                // Uses the same IsDayClose test as the date tile's IsAsap, so for the same date
                // this tip reads ASAP exactly when that tile marks the date as ASAP.
                if (Utils.DateUtils.IsDayClose(originalDate.Value))
                    return Manager.Instance.GetLocalizedString("SendDataSettingsAsap");
                // ToShortDateString formats with the current culture's short date pattern, so the
                // text follows the user's regional settings.
                return originalDate.Value.ToShortDateString();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ShipTypeTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Only the three listed certified values get a localized label. Any other enum value,
            // a null or a non-enum input falls through to null.
            FairbrieftPrinterSettings.Certified? shipType = value as FairbrieftPrinterSettings.Certified?;
            if (shipType.HasValue)
            {
                switch (shipType.Value)
                {
                    case FairbrieftPrinterSettings.Certified.NONE:
                        return Manager.Instance.GetLocalizedString("ShipTypeSettingsNone");
                    case FairbrieftPrinterSettings.Certified.THROW_IN:
                        return Manager.Instance.GetLocalizedString("ShipTypeSettingsThrowIn");
                    case FairbrieftPrinterSettings.Certified.STANDARD:
                        return Manager.Instance.GetLocalizedString("ShipTypeSettingsStandard");
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    
}
