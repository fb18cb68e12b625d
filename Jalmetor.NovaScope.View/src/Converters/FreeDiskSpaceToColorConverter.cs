/*
 * Maps a free disk space text to a status brush: gray when the text is unreadable, red at 48 or
 * below, green above 48, and no brush for negatives.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Jalmetor.NovaScope.View.Converters;

[ValueConversion(typeof(long), typeof(Brush))]
public class FreeDiskSpaceToColorConverter : IValueConverter
{
    public object Convert(object     value,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        // The value is cast to string, so any other type throws. Trailing 'h' characters are
        // removed before parsing. For example, "120h" gives 120 and green, "48" gives red, and
        // null or "abc" gives dark gray.
        if (!int.TryParse(((string)value)?.TrimEnd('h'), out int diskSpaceInGB))
        {
            return System.Windows.Media.Brushes.DarkGray;
        }
        else if (diskSpaceInGB < 0)
        {
            // A negative number yields a null brush, leaving the target without a fill.
            return null;
        }
        else if (diskSpaceInGB <= 48)
        {
            return System.Windows.Media.Brushes.Red;
        }
        else
        {
            return System.Windows.Media.Brushes.Green;
        }
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
