/*
 * Value converters that turn job shipping settings into relative image paths for the grid: print
 * date, priority, certified mode, receipt notification and delivery attempts. Three of them read
 * the bound value alone. The receipt and delivery converters also compare the value with a
 * converter parameter that names which icon slot they fill. Null means the slot shows no icon. The
 * date and certified converters fall back to the error image for a value they can't read.
 */
using System;
using System.Windows.Data;
using FairbrieftClient.Utils;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    public class PrintDateSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is DateTime)
            {
                DateTime PrintDate = (DateTime)value;
                // DateUtils.IsDayClose decides the icon: a date it reports as close gets the
                // send-at-once icon, and any other date gets the calendar icon.
                if (DateUtils.IsDayClose(PrintDate))
                {
                    return "../Resources/send_asap.png";
                }
                else
                {
                    return "../../CommonStyle/Resources/calendar.png";
                }
            }
            // Null or any value that is not a DateTime gets the error image.
            return "../Resources/error.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class PrioritySettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is Alvavex.Wrappers.FairbrieftPrinterSettings.Priority)
            {
                Alvavex.Wrappers.FairbrieftPrinterSettings.Priority Priority = (Alvavex.Wrappers.FairbrieftPrinterSettings.Priority)value;
                // Only WITHIN_24H has an icon. STANDARD, or any value that is not a Priority,
                // yields null, so no image shows.
                if (Priority == Alvavex.Wrappers.FairbrieftPrinterSettings.Priority.WITHIN_24H)
                {
                    return "../Resources/send_within24h.png";
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class CertifiedSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is Certified)
            {
                Certified Certified = (Certified)value;
                // A Certified value outside these three cases falls out of the switch and gets the
                // error image.
                switch(Certified)
                {
                    case Certified.NONE: return "../Resources/send_normal_centered.png";
                    case Certified.THROW_IN: return "../Resources/send_cert.png";
                    case Certified.STANDARD: return "../Resources/send_notif.png";
                }
            }
            return "../Resources/error.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class ReceiptNotificationSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object param = null, System.Globalization.CultureInfo culture = null)
        {
            if (value is ReceiptNotification && param is ReceiptNotification)
            {
                ReceiptNotification ReceiptNotification = (ReceiptNotification)value;
                ReceiptNotification Target = (ReceiptNotification)param;
                // The parameter picks the slot, and BOTH lights both slots. For example, value
                // BOTH with parameter PAPER gives send_receipt.png, while value DIGITAL with
                // parameter PAPER gives null.
                if (Target == ReceiptNotification.PAPER && (ReceiptNotification == ReceiptNotification.PAPER || ReceiptNotification == ReceiptNotification.BOTH))
                {
                    return "../Resources/send_receipt.png";
                }
                if (Target == ReceiptNotification.DIGITAL && (ReceiptNotification == ReceiptNotification.DIGITAL || ReceiptNotification == ReceiptNotification.BOTH))
                {
                    return "../Resources/send_digitalreceipt.png";
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class DeliveryAttemptSettingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType = null, object param = null, System.Globalization.CultureInfo culture = null)
        {
            // A ConverterParameter written as plain text in XAML arrives as a string, fails this
            // int test and gives null, so the parameter must be a typed int.
            if (value is int && param is int)
            {
                int Attempts = (int)value;
                int Target = (int)param;
                // An icon appears only when the count equals the slot's number. Value 2 with
                // parameter 1 returns null, while value 2 with parameter 2 returns
                // send_2attempt.png.
                if (Target == 1 && (Attempts == 1))
                {
                    return "../Resources/send_1attempt.png";
                }
                if (Target == 2 && (Attempts == 2))
                {
                    return "../Resources/send_2attempt.png";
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
