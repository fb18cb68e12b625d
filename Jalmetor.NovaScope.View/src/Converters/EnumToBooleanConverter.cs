using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Converts between an enumeration and a boolean state of
/// the property to which this converter is applied, such that
/// the specified enumeration value maps to true. This is meant
/// for radio buttons where the binding is between the
/// 'IsChecked' property of the radio buttons, switching to "True"
/// for the specified enum value.
/// </summary>
[ValueConversion(typeof(Enum), typeof(bool))]
public class EnumToBooleanConverter : IValueConverter
{
    #region public methods

    /// <summary>
    /// Maps to true only when the bound enum equals the parameter, so the parameter must be the
    /// enum value itself, not its name as a string.
    /// </summary>
    public object Convert(object     value, 
                          Type       targetType, 
                          object     parameter, 
                          CultureInfo culture)
    {
        return value is null ? false : value.Equals(parameter) ? true : false;
    }

    public object ConvertBack(object     value, 
                              Type       targetType, 
                              object     parameter, 
                              CultureInfo culture)
    {
        // return the specified parameter if the converter returned TRUE

        if (value is not null && value.Equals(true))
        {
            // Unchecking cannot tell which other value was meant, so false falls back to a "None"
            // or "Unknown" member if the enum defines one, else throws.
            return parameter;
        }

        if (Enum.IsDefined(targetType, "None"))
        {
            return Enum.Parse(targetType, "None");
        }

        if (Enum.IsDefined(targetType, "Unknown"))
        {
            return Enum.Parse(targetType, "Unknown");
        }

        throw new ArgumentException(
          "cannot convert 'false' to a valid instance of '" + targetType.Name + "'");
    }

    #endregion public methods
}
