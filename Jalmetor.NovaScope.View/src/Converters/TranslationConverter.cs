/*
 * Converts a binding value to its text, using value.ToString() as the key into the current
 * language store; the conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Translates a language store key into the text of the current language.
/// </summary>
[ValueConversion(typeof(object), typeof(string))]
public class TranslationConverter : IValueConverter
{
    public object Convert(object     value,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        // A null value looks up the empty-string key.
        return LanguageStore.Instance.GetString(value?.ToString() ?? string.Empty);
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        // Binding.DoNothing leaves the bound source untouched when the target changes.
        return Binding.DoNothing;
    }
}
