/*
 * Combines several boolean binding values into one, folding left to right from the first value
 * with AND, OR or XOR. The operator comes from the parameter text, parsed case-insensitively into
 * ELogicConverterOperator, and defaults to And. As a MarkupExtension, the converter can be written
 * inline in XAML and returns itself as the provided value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Boolean converter 
/// </summary>
/// <seealso cref="System.Windows.Markup.MarkupExtension" />
/// <seealso cref="System.Windows.Data.IMultiValueConverter" />
public class LogicConverter : MarkupExtension, IMultiValueConverter
{
    /// <inheritdoc />
    public object Convert(object[]   values,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        var theOperator = ELogicConverterOperator.And;

        if (parameter is string operatorTextual)
        {
            // Text that matches no operator name makes Enum.Parse throw ArgumentException. A
            // non-string parameter keeps the default And.
            theOperator = (ELogicConverterOperator)Enum.Parse(typeof(ELogicConverterOperator), operatorTextual, true);
        }

        if (values.Length == 0 || values[0] == DependencyProperty.UnsetValue)
        {
            // An empty list or an unset first value yields false whatever the operator.
            return false;
        }

        // The first value must be a boxed bool. A null throws NullReferenceException and any other
        // type throws InvalidCastException.
        var result = (bool)values[0];

        for (var i = 1; i < values.Length; i++)
        {
            if (values[i] == DependencyProperty.UnsetValue)
            {
                // Unset later values are skipped and leave the running result unchanged. For
                // example, And over [true, unset, false] gives false, and Xor over [true, true,
                // true] gives true.
                continue;
            }

            // Any operator value outside these three cases leaves the result as it was.
            switch (theOperator)
            {
                case ELogicConverterOperator.And:
                    result &= (bool)values[i];
                    break;
                case ELogicConverterOperator.Or:
                    result |= (bool)values[i];
                    break;
                case ELogicConverterOperator.Xor:
                    result ^= (bool)values[i];
                    break;
            }
        }

        return result;
    }

    /// <inheritdoc />
    public object[] ConvertBack(object     value,
                                Type[]     targetTypes,
                                object     parameter,
                                CultureInfo culture)
    {
        // No values flow back to the sources.
        return Array.Empty<object>();
    }

    /// <inheritdoc />
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // Returning this instance lets XAML use the extension itself as the converter.
        return this;
    }
}
