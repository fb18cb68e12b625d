/*
 * Maps an integer quality score to one of three brushes, which can be set in markup and otherwise
 * fall back to built-in colours.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(int), typeof(Brush))]
  public class PhysiocalQualityToColorConverter : IValueConverter
  {
    /// <summary>
    /// Each brush is optional; when it is left null, the switch below uses a built-in brush.
    /// </summary>
    public Brush? HighQualityBrush { get; set; }

    public Brush? MediumQualityBrush { get; set; }

    public Brush? LowQualityBrush { get; set; }

    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      int val;

      if (value is int i)
      {
        val = i;
      }
      else
      {
        // Only a boxed int is accepted; any other value, including null, throws.
        throw new InvalidOperationException("Value must be a integer");
      }

      // Scores up to 2 are low, 6 and above are high, and 3 to 5 are medium; for example, 4 gives
      // the medium brush.
      return val switch
      {
        <= 2 => LowQualityBrush ?? Brushes.Red,
        >= 6 => HighQualityBrush ?? Brushes.Green,
        _ => MediumQualityBrush ?? Brushes.Orange,
      };
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }
}
