/*
 * Colours a calibration result cell. The parameter picks which error of an
 * AnalogIOCalibrationResult to check (zero, positive endpoint or negative endpoint) and which
 * limit applies. An error inside the limit gives green and any other gives red. The cell stays
 * transparent when there is no result or the error is NaN.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using Jalmetor.NovaScope.ViewModel;

namespace Jalmetor.NovaScope.View.Converters;

[ValueConversion(typeof(double), typeof(Brush))]
public class ErrorToBackgroundColorConverter : IValueConverter
{
    public object Convert(object     value, 
                          Type       targetType, 
                          object     parameter, 
                          CultureInfo culture)
    {
        var backgroundBrush = Brushes.Transparent as Brush;

        // Any value that is not an AnalogIOCalibrationResult, including null, keeps the
        // transparent brush.
        if (value is not AnalogIOCalibrationResult result)
        {
            return backgroundBrush;
        }

        double checkedErrorResult;
        double maxAbsoluteError;

        // The parameter is matched case-sensitively against exactly three texts. A null or unknown
        // parameter reaches the default branch and throws.
        switch (parameter?.ToString())
        {
            case "Zero":
                checkedErrorResult = result.ZeroError;
                maxAbsoluteError = result.MaxZeroError;
                break;
            // Both endpoints are checked against the same MaxValueError limit, while the zero
            // point has its own limit.
            case "Positive":
                checkedErrorResult = result.PositiveEndpointError;
                maxAbsoluteError = result.MaxValueError;
                break;
            case "Negative":
                checkedErrorResult = result.NegativeEndpointError;
                maxAbsoluteError = result.MaxValueError;
                break;
            default:
                throw new Exception("Unknown parameter in ErrorToBackgroundColorConverter: " + parameter);
        }

        // A NaN error keeps the brush transparent, so no verdict is shown.
        if (Double.IsNaN(checkedErrorResult) == false)
        {
            // The comparison is strict. For example, with a limit of 0.5, an error of -0.4 is
            // green but -0.5 is red.
            if (Math.Abs(checkedErrorResult) < maxAbsoluteError)
            {
                backgroundBrush = Brushes.Green;
            }
            else
            {
                backgroundBrush = Brushes.Red;
            }
        }

        return backgroundBrush;
    }

    public object ConvertBack(object   value,
                              Type     targetType,
                              object   parameter,
                              CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
