/*
 * Turns an integer value into culture-formatted text and back, using an empty string or 0 when
 * parsing fails.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(int), typeof(string))]
  public class NumberToStringConverter : IValueConverter
  {
    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // The value is read through its text with NumberStyles.Any, so strings such as "1,234" are
      // accepted as well as ints.
      if (value != null && Int32.TryParse(
            value.ToString(),
            NumberStyles.Any,
            culture,
            out int intValue))
      {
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
      // Text that is not an integer becomes 0.
      return 0;
    }
  }
}
