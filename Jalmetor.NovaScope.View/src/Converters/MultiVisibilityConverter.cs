/*
 * Combines several Visibility values so that the result is Visible when any input is Visible and
 * Hidden otherwise; Collapsed inputs count as not visible.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters;

public class MultiVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[]   values,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        object result = Binding.DoNothing;

        // Any entry that is not a Visibility, such as null or an unset value, makes the result
        // DoNothing. An empty array passes this test and yields Hidden.
        if (values.All(x => x is Visibility))
        {
            result = values.Any(x => x is Visibility visibility &&
                                     visibility == Visibility.Visible)
                         ? Visibility.Visible
                         : Visibility.Hidden;
        }

        return result;
    }

    public object[] ConvertBack(object value,
                                Type[] targetTypes,
                                object parameter,
                                CultureInfo culture)
    {
        // A single DoNothing is returned whatever the number of target types.
        return new object[] { Binding.DoNothing };
    }
}
