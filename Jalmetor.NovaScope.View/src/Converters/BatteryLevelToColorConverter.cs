/*
 * Maps a ushort battery percentage to a brush: gray outside the 1–100 range, green above 35,
 * orange from 15 to 35 and red below that. Converting back leaves the source untouched.
 */
namespace Jalmetor.NovaScope.View.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

[ValueConversion(typeof(ushort), typeof(Brush))]
public class BatteryLevelToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is ushort level)
        {
            if ((level > 100) || (level == 0))
            {
                return Brushes.DarkGray;
            }

            if (level > 35)
                // 36-100%. Battery remaining quite good
            {
                return Brushes.Green;
            }

            if (level >= 15)
                // 15-35%. Less than 1/3 battery left
            {
                return Brushes.Orange;
            }
        }

        // Reached for 1–14% and for any value that is not a ushort, such as null.
        return Brushes.Red;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
