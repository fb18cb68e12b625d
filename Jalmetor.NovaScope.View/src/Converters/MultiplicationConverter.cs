/*
 * Scales a numeric binding value by a factor given as the converter parameter, and divides by that
 * factor on the way back to the source. Both numbers are read from their text with the invariant
 * culture and NumberStyles.Any.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters;

[ValueConversion(typeof(double), typeof(double))]
public class MultiplicationConverter : IValueConverter
{
    public object Convert(object     value,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        if (value is null || parameter is null)
        {
            // A missing value or factor leaves the target unchanged.
            return Binding.DoNothing;
        }

        // For example, value 200 with parameter "0.5" gives 100. Because Any permits thousands
        // separators, "1,5" reads as 15.
        if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var valueDouble)
         && double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var parameterDouble))
        {
            if (double.IsNaN(valueDouble) || double.IsNaN(parameterDouble))
            {
                // A NaN on either side skips the update, while infinities pass through into the
                // product.
                return Binding.DoNothing;
            }

            return valueDouble * parameterDouble;
        }

        return Binding.DoNothing;
    }

    public object ConvertBack(object     value,
                              Type       targetType,
                              object     parameter,
                              CultureInfo culture)
    {
        if (value is null || parameter is null)
        {
            // Without both numbers there is nothing to divide, so the source keeps its value.
            return Binding.DoNothing;
        }

        if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var valueDouble) 
         && double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var parameterDouble))
        {
            // A zero factor is rejected because dividing by it would give infinity or NaN.
            if (double.IsNaN(valueDouble) || double.IsNaN(parameterDouble) || parameterDouble == 0)
            {
                return Binding.DoNothing;
            }

            // This reverses the forward scaling: 100 with parameter "0.5" gives back 200.
            return valueDouble / parameterDouble;
        }

        return Binding.DoNothing;
    }
}
