/*
 * Shows a measurement timestamp as hh:mm:ss relative to the begin time of the bound Measurement,
 * with a minus sign before that begin.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Jalmetor.NovaScope.Model;

namespace Jalmetor.NovaScope.View.Converters
{
  public class UnitsToMeasurementTimeConverter : MarkupExtension, IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // The first binding value must be a boxed double, or the cast throws.
      double measurementTime = (double)values[0];
      if (values[1] is not Measurement measurement)
      {
        // Without a Measurement as the second value, the text is "00:00:00".
        return default(TimeSpan)
          .ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
      }
      TimeSpan relativeTime = TimeConverter.RelativeTimeToTimeSpan(
          measurementTime - measurement.MeasurementBegin);
      if (measurementTime >= measurement.MeasurementBegin)
      {
        return relativeTime.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
      }
      // Custom TimeSpan formats print no sign, so the minus is added here as a literal.
      return string.Format(
          CultureInfo.InvariantCulture, "-{0:hh\\:mm\\:ss}", relativeTime);
    }

    public virtual object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object? parameter,
      CultureInfo culture)
    {
      return Array.Empty<object>();
    }

    /// <summary>
    /// Returning itself lets markup use the converter inline.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
