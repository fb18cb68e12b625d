/*
 * Fills a translated template with bound values. The parameter is a LanguageStore key, and the
 * stored string serves as a composite format pattern. Values are formatted with the store's
 * culture, not the binding's culture. The converter serves both single-value and multi-value
 * bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Converters;

[ValueConversion(typeof(object), typeof(string))]
public class FormattedTranslationConverter : IValueConverter, IMultiValueConverter
{
    /// <summary>
    /// Each element fills its placeholder by index. For example, a pattern "{0} of {1}" with values
    /// [3, 10] gives "3 of 10".
    /// </summary>
    public object Convert(object[]   values,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        // Unlike the single-value form, this form calls ToString on the parameter directly, so a
        // null parameter throws.
        return string.Format(LanguageStore.Instance.CurrentCulture,
                             LanguageStore.Instance.GetString(parameter.ToString() ?? string.Empty),
                             values);
    }

    public object[] ConvertBack(object     value,
                                Type[]     targetTypes,
                                object     parameter,
                                CultureInfo culture)
    {
        // No values flow back to the sources.
        return Array.Empty<object>();
    }

    public object Convert(object     value,
                          Type       targetType,
                          object   parameter,
                          CultureInfo culture)
    {
        var culture2 = LanguageStore.Instance.CurrentCulture;
        var lgString = LanguageStore.Instance.GetString(parameter?.ToString() ?? string.Empty);
        // The single value only fills {0}; a pattern that references {1} or higher throws
        // FormatException.
        return string.Format(culture2, lgString, value);
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
