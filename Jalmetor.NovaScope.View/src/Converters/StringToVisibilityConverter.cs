/*
 * Shows the element for non-blank strings and hides it otherwise. The parameter chooses Collapsed
 * or Hidden for the hidden case.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(object), typeof(Visibility))]
  public class StringToVisibilityConverter : IValueConverter
  {
    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // A value that is not a string counts as blank, because the "as" cast gives null.
      return string.IsNullOrWhiteSpace(value as string)
        ? InvisibleVisibility(ParseVisibility(parameter))
        : Visibility.Visible;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      return Binding.DoNothing;
    }

    /// <summary>
    /// A Visible parameter cannot keep blank text shown; anything other than Collapsed becomes
    /// Hidden.
    /// </summary>
    private static Visibility InvisibleVisibility(Visibility defaultVisibility)
    {
      return defaultVisibility == Visibility.Collapsed
        ? Visibility.Collapsed
        : Visibility.Hidden;
    }

    private static Visibility ParseVisibility(object? parameter)
    {
      if (parameter is null)
      {
        return Visibility.Hidden;
      }

      // The parameter is matched by its ending, so "Empty=Collapsed" selects Collapsed; text with
      // neither ending falls back to Hidden.
      string param = parameter.ToString()?.TrimEnd() ?? string.Empty;
      if (param.EndsWith(
        nameof(Visibility.Visible),
        StringComparison.OrdinalIgnoreCase))
      {
        return Visibility.Visible;
      }

      if (param.EndsWith(
        nameof(Visibility.Collapsed),
        StringComparison.OrdinalIgnoreCase))
      {
        return Visibility.Collapsed;
      }

      return Visibility.Hidden;
    }
  }
}
