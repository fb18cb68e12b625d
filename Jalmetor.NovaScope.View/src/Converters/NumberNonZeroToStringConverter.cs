/*
 * Shows an integer as text and leaves zero or unparsable values blank; converting back turns text
 * into an int and uses 0 when it cannot parse.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(int), typeof(string))]
  public class NumberNonZeroToStringConverter : IValueConverter
  {
    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // NumberStyles.Any with the binding culture accepts group separators, signs and zero
      // fractions, so "1,000" in an English culture gives 1000.
      if (value != null && Int32.TryParse(
            value.ToString(),
            NumberStyles.Any,
            culture,
            out int intValue))
      {
        if (intValue == 0)
        {
          return string.Empty;
        }
        return intValue.ToString(culture);
      }
      return string.Empty;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      if (value != null && Int32.TryParse(
            value.ToString(),
            NumberStyles.Any,
            culture,
            out int intValue))
      {
        return intValue;
      }
      // Blank or bad text becomes 0, which shows as blank again when converted forward.
      return 0;
    }
  }
}
