/*
 * Four signal statistics that start as NaN, so an unset value compares false with any number.
 */
namespace Jalmetor.NovaScope.Model.GAT.Results;

public class MultipleValuesOfSignalResults
{
    public MultipleValuesOfSignalResults()
    {
        Average = double.NaN;
        SD = double.NaN;
        Max = double.NaN;
        Min = double.NaN;
    }

    public double Average { get; set; }
    public double SD { get; set; }
    public double Max { get; set; }
    public double Min { get; set; }
}
