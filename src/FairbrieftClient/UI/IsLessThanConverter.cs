/*
 * Returns whether the first of two bound numbers is less than the second, widening int or long
 * inputs to long before comparing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FairbrieftClient.UI
{
    public class IsLessThanConverter : IMultiValueConverter

    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value count other than two yields false.
            if (values.Length != 2)
            {
                return false;
            }

            // Inputs of any other type, including null, stay 0, so e.g. a null first value against
            // 5 gives true.
            var ValueInteger = 0L;
            var ValueLimit = 0L;

            if (values[0] is int)
            {
                ValueInteger = (int)values[0];
            }
            else if (values[0] is Int64)
            {
                ValueInteger = (long)values[0];
            }

            if (values[1] is int)
            {
                ValueLimit = (int)values[1];
            }
            else if (values[1] is Int64)
            {
                ValueLimit = (long)values[1];
            }

            return ((ValueInteger) < ValueLimit);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
