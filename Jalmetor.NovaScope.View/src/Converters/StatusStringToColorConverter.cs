/*
 * Picks a brush for a status text. In normal mode, the listed states get one colour and all other
 * text gets another. In inverse mode, only "Not zeroed" gets that second colour and everything
 * else is grey. Each call creates a new brush.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Jalmetor.NovaScope.View.Converters
{
  public class StatusStringToColorConverter : IValueConverter
  {
    public object? Convert(
      object value,
      System.Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      bool hasInverseColor = false;
      // Inverse mode is on only when the parameter text is exactly "True"; the comparison is
      // case-sensitive.
      if (parameter != null)
      {
        if (parameter.ToString() == bool.TrueString)
        {
          hasInverseColor = true;
        }
        else
        {
          hasInverseColor = false;
        }
      }

      // Non-string values are compared through their ToString text, and null becomes empty, which
      // matches none of the states.
      string valueString = (value as string)
        ?? value?.ToString() ?? string.Empty;

      if (!hasInverseColor)
      {
        // The comparisons are exact and ordinal, so any change in wording or case makes a status
        // take the other colour.
        if (valueString.Equals("Ok")
            || valueString.Equals("Connected")
            || valueString.Equals("StartingUp")
            || valueString.Equals("Zero-ing Successful!")
            || valueString.Equals("Not zeroed")
            || valueString.Equals("Electrode(s) not connected")
            || valueString.Equals("Sensor not connected")
            || valueString.Equals("Sensor off patient")
            || valueString.Equals("Searching for pulse"))
        {
          return new SolidColorBrush(Color.FromRgb(131, 165, 121));
        }

        return new SolidColorBrush(Color.FromRgb(196, 108, 108));
      }

      // In inverse mode, "Not zeroed" gets the colour used for unmatched text in normal mode.
      if (valueString.Equals("Not zeroed"))
      {
        return new SolidColorBrush(Color.FromRgb(196, 108, 108));
      }

      return new SolidColorBrush(Color.FromRgb(170, 170, 170));
    }

    public object? ConvertBack(object value, System.Type targetType,
        object? parameter, CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }
}
