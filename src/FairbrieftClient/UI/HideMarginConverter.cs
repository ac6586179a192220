/*
 * Picks one of two margins from the converter parameter according to a bound bool, for one-way
 * bindings only, since ConvertBack returns DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FairbrieftClient.UI
{
    public class HideMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                if (parameter is string parameters)
                {
                    // The parameter holds two comma-separated left,top,right,bottom groups split
                    // by '|', e.g. "0,5,0,0|0,0,0,0": true yields Thickness(0,5,0,0), false
                    // Thickness(0,0,0,0).
                    var inputVals = parameters.Split('|');
                    if ((bool)value)
                    {
                        var convVals = new[] { int.Parse(inputVals[0].Split(',')[0]), int.Parse(inputVals[0].Split(',')[1]), int.Parse(inputVals[0].Split(',')[2]), int.Parse(inputVals[0].Split(',')[3]) };
                        return new Thickness(convVals[0], convVals[1], convVals[2], convVals[3]);
                    }
                    return new Thickness((int.Parse(inputVals[1].Split(',')[0])), (int.Parse(inputVals[1].Split(',')[1])), (int.Parse(inputVals[1].Split(',')[2])), (int.Parse(inputVals[1].Split(',')[3])));
                }
            }

            // A non-bool value or a non-string parameter yields a zero Thickness.
            return default(Thickness);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
