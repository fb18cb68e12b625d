/*
 * Specialises the double list to 32-bit samples: each y-value is compressed into an int through a
 * DataCompressor built from minValue, maxValue and int.MaxValue, and is written to disk as four
 * bytes.
 */
using System.Globalization;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model.LargeList;

/// <summary>
///     Stores large amounts of data, only a subset of samples is stored in memory. Data is backed by
///     disk.
/// </summary>
public sealed class LargeListRandDouble32 : LargeListRandDouble<int>
{
    public LargeListRandDouble32(LargeListContainer parentContainer, double minValue, double maxValue, string storagePath) : base(parentContainer, storagePath)
    {
        InternalDataSize = 4;
        double offset = minValue;
        // Value span per unit of int.MaxValue; for -10 to 10 it is 20 / 2147483647.
        double factor = (maxValue - minValue) / GetMaxValue;
        this.DataCompressor = new DataCompressor(offset, factor);
    }

    protected override int InvalidValue => NaNNumbers.NaN32Bits;

    protected override double GetMaxValue => int.MaxValue;

    protected override byte[] ConvertStoredValueToDiskValue(int value)
    {
        // BitConverter uses the machine's byte order, and ConvertDiskValueToStoredValue reads the
        // bytes back in that same order.
        return BitConverter.GetBytes(value);
    }

    protected override int ConvertDiskValueToStoredValue(byte[] inputData, int startIndex)
    {
        return BitConverter.ToInt32(inputData, startIndex);
    }

    protected override int CompressDouble(double value)
    {
        return this.DataCompressor!.CompressToInteger(value);
    }

    protected override object? ConvertStoredValueToSourceValue(int storedValue)
    {
        return this.DataCompressor!.Decompress(storedValue);
    }

    /// <summary>
    /// Get the stored values mathematically relevant, replace the invalid(NaN) values with doubleNaN
    /// </summary>
    protected override double GetStoredValueAsDouble(ICollection<int> sampleValues, int index)
    {
        if (index > LastValidSourceIndex)
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble32: GetStoredValueAsDouble, index was bigger then lastValidSourceIndex");
        }
        // An index past the collection returns NaN; one past LastValidSourceIndex is only logged.
        if (index >= sampleValues.Count)
        {
            return NaNNumbers.NaNDouble;
        }
        var value = sampleValues.ToList()[index];
        // Returns the raw stored int as a double, not the decompressed value; only the NaN32Bits
        // marker becomes NaN.
        if (value != NaNNumbers.NaN32Bits)
        {
            return value; 
        }
        return NaNNumbers.NaNDouble;
    }
}
