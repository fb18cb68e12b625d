/*
 * Formats a bound DateTime for display, taking its date and time patterns and its culture from the
 * LanguageStore singleton rather than from the binding's culture. The converter parameter text
 * picks which parts appear.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Converters;

public class DateTimeFormatter : IValueConverter
{
    public object Convert(object value, 
                          Type        targetType, 
                          object      parameter, 
                          CultureInfo culture)
    {
        if (value is null)
        {
            // A null value returns DoNothing, so the target keeps its current text instead of
            // showing an empty string.
            return Binding.DoNothing;
        }

        DateTime dt;

        if (value is DateTime)
        {
            dt = (DateTime)value;
        }
        else
        {
            // Only a boxed DateTime is formatted; any other type also yields DoNothing.
            return Binding.DoNothing;
        }

        var sConverter = string.Empty;

        if (parameter is not null)
        {
            // A non-string parameter makes this cast throw InvalidCastException.
            sConverter = (string)parameter;
        }

        var result = string.Empty;

        // Contains is a substring test, so a parameter such as "DateTime" matches both options.
        // The date pattern comes first, then the time pattern after a space; with only the time
        // option the format begins with that space.
        if (sConverter.Contains(DateOption))
        {
            result += Settings.LanguageStore.LanguageStore.Instance.DateFormat;
        }

        if (sConverter.Contains(TimeOption))
        {
            result += " " + Settings.LanguageStore.LanguageStore.Instance.TimeFormat;
        }

        // With neither option the format string stays empty, and DateTime.ToString treats an empty
        // format as the culture's general "G" pattern.
        return dt.ToString(result, Settings.LanguageStore.LanguageStore.Instance.CurrentCulture);
    }

    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
    {
        // The conversion is one-way; the source never receives a value back.
        return null;
    }

    public const string DateOption = "Date";
    public const string TimeOption = "Time";
}
