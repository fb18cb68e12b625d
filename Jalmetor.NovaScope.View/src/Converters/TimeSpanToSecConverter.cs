/*
 * Shows a TimeSpan as seconds with one decimal place and reads such text back as a TimeSpan, using
 * the current culture from LanguageStore.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(TimeSpan), typeof(string))]
  public class TimeSpanToSecConverter : IValueConverter
  {
    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // "s\.f" prints only the seconds component and tenths, so 1 minute 2.34 seconds shows as
      // "2.3" and the minutes are dropped.
      return ((TimeSpan?)value)?.ToString(
        @"s\.f",
        LanguageStore.Instance.CurrentCulture) ?? string.Empty;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      double totalSeconds = System.Convert.ToDouble(
        value, LanguageStore.Instance.CurrentCulture);
      // The seconds are scaled to whole milliseconds and truncated; for example, "1.25" gives 1250
      // ms.
      return new TimeSpan(0, 0, 0, 0, (int)(totalSeconds * 1000));
    }
  }
}
