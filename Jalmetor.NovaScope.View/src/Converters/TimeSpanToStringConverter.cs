using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(string), typeof(TimeSpan))]
  public class TimeSpanToStringConverter : IValueConverter
  {
    private static readonly TimeSpan OneMinuteSpan = new TimeSpan(0, 1, 0);
    private static readonly TimeSpan OneHourSpan = new TimeSpan(1, 0, 0);

    /// <summary>
    /// Converts the TimeSpan to string dependent on the duration
    /// If duration is less than a minute, ss
    /// If duration is less than an hour, m:ss
    /// Otherwise, h:mm:ss
    /// </summary>
    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      var result = string.Empty;
      if (value is TimeSpan time)
      {
        // 45 s shows as "45", 125 s as "2:05", and 3725 s as "1:02:05"; negative spans use the
        // seconds format, and days past 24 h are not shown.
        if (time < OneMinuteSpan)
        {
          result = time.ToString("ss");
        }
        else if (time < OneHourSpan)
        {
          result = time.ToString(@"m\:ss");
        }
        else
        {
          result = time.ToString(@"h\:mm\:ss");
        }
      }
      return result;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      /* We try to parse several valid TimeSpan formats, first the one with hours,
       * if this failes we try the one with minutes only, and finally, if this fails as well
       * we try the one (ss) without any minutes or hours. */
      TimeSpan time = TimeSpan.Zero;
      if (value is string text)
      {
        // The hours format is tried first so "1:02:05" is not read as minutes; "ss" needs two
        // digits, so text like "5" or "90" is read as plain seconds.
        if (TimeSpan.TryParseExact(text, @"h\:mm\:ss",
                                    CultureInfo.InvariantCulture, out TimeSpan result))
        {
          time = result;
        }
        else if (TimeSpan.TryParseExact(text, @"m\:ss",
                                          CultureInfo.InvariantCulture, out result))
        {
          time = result;
        }
        else if (TimeSpan.TryParseExact(text, "ss",
                                          CultureInfo.InvariantCulture, out result))
        {
          time = result;
        }
        else if (Int32.TryParse(text, out int seconds) && seconds >= 0)
        {
          // Negative or non-numeric text leaves the result at zero.
          time = new TimeSpan(0, 0, seconds);
        }
      }
      return time;
    }
  }
}
