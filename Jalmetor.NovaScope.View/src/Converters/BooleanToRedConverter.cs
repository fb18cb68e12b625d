/*
 * Gives a red brush when the bound value is true and a transparent one for false or null.
 * Conversion back leaves the source unchanged.
 */
namespace Jalmetor.NovaScope.View.Converters;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

[ValueConversion(typeof(bool), typeof(Visibility))]
public class BooleanToRedConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if ((bool?) value == true)
        {
            return Brushes.Red;
        }

        return Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
