/*
 * Formats a bound double as a culture-aware "N" number string for display. A string parameter sets
 * the decimal places and, with a leading "+", marks positive values; NaN and infinities show as
 * "---".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters.CRT
{
  public class DoubleToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType,
        object parameter, CultureInfo culture)
    {
      if (!(value is double))
      {
        return value?.ToString() ?? string.Empty;
      }
      double doubleValue = (double)value;

      if (double.IsNaN(doubleValue) || double.IsInfinity(doubleValue))
      {
        return "---";
      }

      int decimalValue = 0;
      bool showPlus = false;
      if ((parameter is string parameterString))
      {
        if (parameterString.StartsWith("+", StringComparison.Ordinal))
        {
          showPlus = true;
        }
        // The whole parameter text is parsed, so "+2" gives 2 decimals because int.TryParse
        // accepts a leading sign; text that does not parse falls back to 0 decimals.
        if (!int.TryParse(parameter.ToString(), out decimalValue))
          decimalValue = 0;
      }

      string result = doubleValue.ToString("N" + decimalValue.ToString(), culture);

      // For example, 3.14159 with "+2" gives "+3.14"; zero and negative values get no plus.
      if (showPlus && doubleValue > 0)
        result = "+" + result;

      return result;
    }

    public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
