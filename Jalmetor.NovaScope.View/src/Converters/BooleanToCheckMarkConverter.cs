/*
 * Turns a Boolean into an icon path: the OK icon for true and the cancel icon for false.
 * Conversion back does nothing.
 */
namespace Jalmetor.NovaScope.View.Converters;

using System;
using System.Globalization;
using System.Windows.Data;

[ValueConversion(typeof(Boolean), typeof(string))]
public class BooleanToCheckMarkConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Boolean b)
        {
            if(b)
            {
                return "/Icons/OKIcon.png";
            }
            return "/Icons/CancelIcon.png";
        }
        // Null or non-Boolean input returns Binding.DoNothing, so the target keeps its current
        // value.
        return Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
