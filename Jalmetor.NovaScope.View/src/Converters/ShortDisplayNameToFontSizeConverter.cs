/*
 * Chooses a smaller font size for long names so they fit.
 */
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversionAttribute(typeof(string), typeof(double))]
  public class ShortDisplayNameToFontSizeConverter : IValueConverter
  {
    /// <summary>
    /// Names longer than 11 characters get size 11; for example, a 12-character name gets 11 and an
    /// 11-character name gets 15.
    /// </summary>
    private const double MaxNormalLength = 11;

    private const double SizeNormal = 15;
    private const double SizeSmall = 11;

    public object? Convert(object value, System.Type targetType,
        object? parameter, CultureInfo culture)
    {
      if (value is not string name)
      {
        // Non-string values leave the target font size unchanged.
        return Binding.DoNothing;
      }
      return name.Length > MaxNormalLength ? SizeSmall : SizeNormal;
    }

    public object? ConvertBack(object value, System.Type targetType,
        object? parameter, CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }
}
