/*
 * Turns an Envelope value into display text for a tooltip binding by handing it to
 * EnumUtils.GetEnumDescription. The result is whatever that helper produces for the given member.
 */
using static Alvavex.Wrappers.FairbrieftPrinterSettings;

namespace FairbrieftClient.UI.GridSettings
{
    public class EnvelopeTipConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType = null, object Param = null, System.Globalization.CultureInfo culture = null)
        {
            // Anything that is not an Envelope, including null, gives null. A boxed Envelope of
            // any value passes straight through to the helper.
            if (value is Envelope)
            {
                Envelope Envelope = (Envelope)value;
                return EnumUtils.GetEnumDescription(Envelope);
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
