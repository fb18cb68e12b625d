using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Converts between an enumeration and a visibility state of
/// the property to which this converter is applied, such that
/// the specified enumeration value maps to visibility of Visible.
/// </summary>
[ValueConversion(typeof(Enum), typeof(Visibility))]
public class EnumToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Non-matching values give Hidden, not Collapsed, so hidden elements keep their layout space.
    /// </summary>
    public object Convert(object     value,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        return value is not null && value.Equals(parameter) 
                   ? Visibility.Visible 
                   : Visibility.Hidden;
    }

    public object ConvertBack(object     value, 
                              Type       targetType, 
                              object     parameter, 
                              CultureInfo culture)
    {
        // return the specified parameter if the converter returned visibility

        if (value is not null && value.Equals(Visibility.Visible))
        {
            return parameter;
        }

        // Hidden cannot be mapped back to a specific member, so the same None/Unknown fallback as
        // the boolean converter applies.
        if (Enum.IsDefined(targetType, "None"))
        {
            return Enum.Parse(targetType, "None");
        }

        if (Enum.IsDefined(targetType, "Unknown"))
        {
            return Enum.Parse(targetType, "Unknown");
        }

        throw new ArgumentException("cannot convert 'false' to a valid instance of '" + 
                                    targetType.Name + "'");
    }
}
