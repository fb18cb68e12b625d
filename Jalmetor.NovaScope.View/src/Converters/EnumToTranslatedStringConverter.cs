/*
 * Turns an enum value into display text. It builds a key from the enum's type name, the value name
 * and an optional parameter suffix, then looks that key up in the LanguageStore singleton.
 * Non-enum inputs and missing keys are each logged once through a static list shared by all
 * instances. A missing translation falls back to the raw value name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Converter for translating enumeration values to strings.  For example, if the
/// enumeration is EUnit, then we search LanguageStore for "EUnit.value".
/// </summary>
[ValueConversion(typeof(Enum), typeof(string))]
public class EnumToTranslatedStringConverter : IValueConverter
{
    public object Convert(object     value,
                          System.Type    targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        if (value is null)
        {
            return Binding.DoNothing;
        }

        if (!value.GetType().IsEnum)
        {
            // Non-enum input is logged under its own text, at most once per distinct text; empty
            // text is never logged. Either way the result is DoNothing.
            var typeKey = value.ToString() ?? string.Empty;

            if (!string.IsNullOrEmpty(typeKey) && !loggedKeys.Contains(typeKey))
            {
                loggedKeys.Add(typeKey);
                Logger.Error(CultureInfo.InvariantCulture, "EnumToTranslatedStringConverter: input '{0}' is not an enumeration!", typeKey);
            }

            return Binding.DoNothing;
        }

        var eType = value.GetType().Name;
        var eValue = value.ToString() ?? string.Empty;
        var eSuffix = (parameter == null) ? string.Empty : parameter.ToString() ?? string.Empty;
        // The suffix is appended with no separator. For example, EUnit.Meter with parameter
        // "Short" looks up "EUnit.MeterShort".
        var key = eType + "." + eValue + eSuffix;

        if (Settings.LanguageStore.LanguageStore.Instance.ContainsKey(key))
        {
            return Settings.LanguageStore.LanguageStore.Instance.GetString(key);
        }

        if (!loggedKeys.Contains(key))
        {
            loggedKeys.Add(key);
            Logger.Error(CultureInfo.InvariantCulture, "EnumToTranslatedStringConverter: no string found for enumeration value '{0}'!", key);
        }

        // The fallback is the bare value name, for example "Meter", not the full key.
        return eValue;
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        return Binding.DoNothing;
    }

    /// <summary>
    /// This list is static, so one instance's logging suppresses repeats from every other instance.
    /// It grows by one entry for each distinct failing key and is searched linearly.
    /// </summary>
    private static readonly List<string> loggedKeys = new();
}
