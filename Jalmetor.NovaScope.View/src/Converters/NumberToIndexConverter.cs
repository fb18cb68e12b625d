/*
 * Moves between 1-based numbers and 0-based indexes by subtracting one forward and adding one
 * back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(int), typeof(int))]
  public class NumberToIndexConverter : IValueConverter
  {
    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // Null stays null; a boxed non-int value makes the cast throw.
      return ((int?)value) - 1;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      return ((int?)value) + 1;
    }
  }
}
