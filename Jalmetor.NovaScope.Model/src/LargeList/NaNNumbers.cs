/*
 * Sentinels for missing samples: the minimum value for integer types and NaN for double.
 */
namespace Jalmetor.NovaScope.Model.LargeList;

public static class NaNNumbers
{
    public static readonly int NaN32Bits = int.MinValue;
    public static readonly short NaN16Bits = short.MinValue;
    public static readonly double NaNDouble = double.NaN;
}
