/*
 * Turns boolean input into a Visibility for single-value and multi-value bindings: true hides and
 * false shows. The parameter text does two jobs. Its ending (Visible, Collapsed, otherwise Hidden)
 * chooses how a hidden element is hidden and what a null input shows. In the multi-value form, a
 * leading "OR" also selects the combining operator handed to NullableBooleanConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Converter class from <see cref="bool"/> or <see cref="bool?"/> to a <see cref="Visibility"/>.
/// </summary>
[ValueConversion(typeof(object), typeof(Visibility))]
public class InvertBooleanToVisibilityConverter : IValueConverter, IMultiValueConverter
{
    public object Convert(object[]   values,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        var newVisibility = ParseVisibility(parameter);
        // The combined result decides the outcome: true hides and false shows. The combining call
        // receives two flags, whether the parameter ends in Visible and whether it starts with OR.
        if (NullableBooleanConverter.Convert(values, newVisibility == Visibility.Visible, ParseOrOperator(parameter)))
        {
            // Even when the parameter ends in Visible, a hidden result becomes Hidden, because
            // InvisibleVisibility keeps only Collapsed.
            return InvisibleVisibility(ParseVisibility(parameter));
        }

        return Visibility.Visible;
    }

    public object[] ConvertBack(object value,
                                Type[] targetTypes,
                                object parameter,
                                CultureInfo culture)
    {
        return Array.Empty<object>();
    }

    public object Convert(object     value,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        // The parameter is passed as null here, so its text only shapes the visibility and never
        // the boolean reading.
        var nullable = NullableBooleanConverter.ConvertToNullableBool(value, null);

        // For example, with parameter "Collapsed", true gives Collapsed, false gives Visible and
        // null gives Collapsed. With "Visible", null stays Visible but true gives Hidden.
        return nullable != null
                   ? nullable.Value ? InvisibleVisibility(ParseVisibility(parameter)) : Visibility.Visible
                   : ParseVisibility(parameter);
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        return Binding.DoNothing;
    }

    private static Visibility InvisibleVisibility(Visibility defaultVisibility)
    {
        // Only Collapsed survives; every other requested state collapses to Hidden.
        return defaultVisibility == Visibility.Collapsed ? Visibility.Collapsed : Visibility.Hidden;
    }

    /// <summary>
    /// Parses <paramref name="parameter"/> and returns the requested visibility state.
    /// </summary>
    private static Visibility ParseVisibility(object parameter)
    {
        if (parameter is null)
        {
            return Visibility.Hidden;
        }

        // Only the end of the text matters, compared case-insensitively after trailing whitespace
        // is trimmed, so "OR Collapsed" yields Collapsed.
        var s = parameter.ToString()?.TrimEnd() ?? string.Empty;

        if (s.EndsWith("Visible", StringComparison.OrdinalIgnoreCase))
        {
            return Visibility.Visible;
        }

        if (s.EndsWith("Collapsed", StringComparison.OrdinalIgnoreCase))
        {
            return Visibility.Collapsed;
        }

        return Visibility.Hidden;
    }

    /// <summary>
    /// The parameter is dereferenced without a null check, so the multi-value form needs a non-null
    /// parameter. The fallback only covers a ToString that returns null.
    /// </summary>
    private static bool ParseOrOperator(object parameter)
    {
        return parameter.ToString()?.TrimStart().StartsWith("OR", StringComparison.OrdinalIgnoreCase) ?? false;
    }
}
