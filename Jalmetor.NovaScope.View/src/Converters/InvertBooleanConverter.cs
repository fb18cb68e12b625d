/*
 * Negates a boolean-like value and shapes the result by the binding's target type: plain bool,
 * nullable bool, or any IConvertible type through Convert.ChangeType. NullableBooleanConverter
 * reads the value and parameter as booleans. ConvertBack performs the same negation, so the
 * converter undoes itself.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters;

[ValueConversion(typeof(object), typeof(object))]
public class InvertBooleanConverter : IValueConverter
{
    public object Convert(object     value,
                          Type       targetType,
                          object   parameter,
                          CultureInfo culture)
    {
        if (targetType == typeof(bool))
        {
            return !NullableBooleanConverter.ConvertToBool(value, parameter);
        }

        if (targetType == typeof(bool?))
        {
            var nullable = NullableBooleanConverter.ConvertToNullableBool(value, parameter);
            // A null reading stays null instead of being negated.
            return nullable == null ? null : !nullable.Value;
        }

        if (typeof(IConvertible).IsAssignableFrom(targetType))
        {
            var nullable = NullableBooleanConverter.ConvertToNullableBool(value, parameter);
            bool? result = nullable == null ? null : !nullable.Value;

            try
            {
                // ChangeType turns a bool into numbers or text; for example, an inverted true
                // becomes 0 for an int target. A null result cannot become a value type and throws
                // InvalidCastException.
                return System.Convert.ChangeType(result, targetType, culture);
            }
            catch (InvalidCastException)
            {
                if (parameter is null)
                {
                    return DependencyProperty.UnsetValue;
                }

                // On failure, the conversion retries with the parameter as the value and no
                // parameter. The nested call therefore ends in UnsetValue at worst instead of
                // recursing further.
                return Convert(parameter, targetType, null, culture);
            }
        }

        // cannot convert; return the dummy 'do nothing' value

        return Binding.DoNothing;
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        // Inverting twice restores the original, so the forward conversion also serves as the way
        // back.
        return Convert(value, targetType, parameter, culture);
    }
}
