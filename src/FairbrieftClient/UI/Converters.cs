/*
 * Value converters for WPF bindings that turn settings and job values into things to display: an
 * action that unchecks a toggle button, image URIs, localized tooltip text, file names, booleans,
 * visibility and a background brush. Each converter stands alone and shares no state with the
 * others. Most pass a value of the wrong type through unchanged or fall back to a fixed result.
 * None converts back: they either throw NotSupportedException or return
 * DependencyProperty.UnsetValue.
 */
using Alvavex.Wrappers;
using MahApps.Metro.Controls;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace FairbrieftClient.UI
{
  /// <summary>
  /// Returns a delegate instead of a display value, so the binding target receives something to
  /// invoke later. Invoking it unchecks the given ToggleButton; for any other value it is an action
  /// that does nothing.
  /// </summary>
  public class UntoggleConverter : IValueConverter
  {
    public object Convert(object value, Type targetType = null, object Param = null, CultureInfo culture = null)
    {
      if (value is ToggleButton Toggle)
        return new Action(() => { Toggle.IsChecked = false; });
      else
        return new Action(() => { });
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  public class DescriptionNotEmptyConverter : IValueConverter
  {
    public object Convert(object value, Type targetType = null, object Param = null, CultureInfo culture = null)
    {
      // A null, empty or whitespace-only description counts as absent and picks the disabled icon;
      // any other text picks the enabled one.
      if (value is String Description && !String.IsNullOrWhiteSpace(Description))
        return new Uri("Resources/description_enabled.png", UriKind.Relative);
      else
        return new Uri("Resources/description_disabled.png", UriKind.Relative);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  public class DescriptionTipConverter : IValueConverter
  {
    public object Convert(object value, Type targetType = null, object Param = null, CultureInfo culture = null)
    {
      // With a description, the localized host tip and the description are joined by one space,
      // e.g. a description "Office" gives the host tip followed by " Office". Otherwise only the
      // generic tip text is returned.
      if (value is String Description && !String.IsNullOrWhiteSpace(Description))
        return Localization.Manager.Instance.GetLocalizedString("ActionDescriptionHostTip") + " " + Description;
      else
        return Localization.Manager.Instance.GetLocalizedString("ActionDescriptionTip");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  public class GetEnvelopeToolTipText : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is FairbrieftPrinterSettings.Envelope)
      {
        // C4 and C6 get localized tooltip text, while Automatic, DL, C5 and any other envelope
        // value use the enum's description. Values that are not envelopes are returned as they
        // came in.
        switch ((FairbrieftPrinterSettings.Envelope)value)
        {
          case FairbrieftPrinterSettings.Envelope.Automatic:
            return EnumUtils.GetEnumDescription((FairbrieftPrinterSettings.Envelope)value);
          case FairbrieftPrinterSettings.Envelope.DL:
            return EnumUtils.GetEnumDescription((FairbrieftPrinterSettings.Envelope)value);
          case FairbrieftPrinterSettings.Envelope.C4:
            return Localization.Manager.Instance.GetLocalizedString("EnvelopeC4");
          case FairbrieftPrinterSettings.Envelope.C6:
            return Localization.Manager.Instance.GetLocalizedString("EnvelopeC6");
          case FairbrieftPrinterSettings.Envelope.C5:
          default:
            return EnumUtils.GetEnumDescription((FairbrieftPrinterSettings.Envelope)value);
        }
      }
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }
  }

  public class GetEnvelopeToolTipImage : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is FairbrieftPrinterSettings.Envelope)
      {
        // Only C4 has its own picture. C6 and DL share one image, and Automatic, C5 and any other
        // envelope return null; non-envelope values pass through.
        switch ((FairbrieftPrinterSettings.Envelope)value)
        {
          case FairbrieftPrinterSettings.Envelope.Automatic:
            return null;
          case FairbrieftPrinterSettings.Envelope.C4:
            return ("Resources/c4.png");
          case FairbrieftPrinterSettings.Envelope.C6:
            return ("Resources/c6c5.png");
          case FairbrieftPrinterSettings.Envelope.C5:
            return null;
          case FairbrieftPrinterSettings.Envelope.DL:
            return ("Resources/c6c5.png");
          default:
            return null;
        }
      }
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }
  }

  public class GetFileNameConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Non-string values, null included, pass through. A string path is cut to its last segment,
      // e.g. a full path ending in letter.pdf gives letter.pdf.
      if(!(value is string))
        return value;

      return System.IO.Path.GetFileName((string)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }
  }

  public class JobStateEqualsToBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Both the bound value and the converter parameter must be boxed JobState values. A
      // parameter given as plain text, or null on either side, gives false instead of a
      // comparison.
      if (value is JobState && parameter is JobState)
      {
        JobState jobState = (JobState)value;
        JobState compareTo = (JobState)parameter;

        return jobState == compareTo;
      }
      return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }
  }

  /// <summary>
  /// Non-bool values, null included, pass through unchanged.
  /// </summary>
  public class InverseBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool Flag)
        return !Flag;
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Takes a bool?: only false is visible; true and null (not known yet) collapse.
  /// </summary>
  public class InverseTernaryBooleanToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (value is bool Flag && !Flag) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Greys the preview while its processing is below 100 percent; a finished or missing value
  /// leaves it clear.
  /// </summary>
  public class PercentageBackgroundColor : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null counts as finished. Any other value must convert to double, e.g. 42 gives the light
      // grey brush, and 100 or 150 gives the transparent one.
      return (value != null && System.Convert.ToDouble(value) < 100) ? Brushes.LightGray : Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
