/*
 * Specialises the double list to 16-bit samples: each y-value is compressed into a short through a
 * DataCompressor built from minValue, maxValue and short.MaxValue, and is written to disk as two
 * bytes.
 */
using System.Globalization;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model.LargeList;

/// <summary>
///     Stores large amounts of data, only a subset of samples is stored in memory. Data is backed by
///     disk.
/// </summary>
public sealed class LargeListRandDouble16 : LargeListRandDouble<short>
{
    public LargeListRandDouble16(LargeListContainer parentContainer, double minValue, double maxValue, string storagePath) : base(parentContainer, storagePath)
    {
        InternalDataSize = 2;
        var offset = minValue;
        // Value span per unit of short.MaxValue; for -10 to 10 it is 20 / 32767.
        var factor = (maxValue - minValue) / GetMaxValue;
        this.DataCompressor = new DataCompressor(offset, factor);
    }

    protected override short InvalidValue => NaNNumbers.NaN16Bits;

    protected override double GetMaxValue => short.MaxValue;

    protected override byte[] ConvertStoredValueToDiskValue(short value)
    {
        // BitConverter uses the machine's byte order, and ConvertDiskValueToStoredValue reads the
        // bytes back in that same order.
        return BitConverter.GetBytes(value);
    }

    protected override short ConvertDiskValueToStoredValue(byte[] inputData, int startIndex)
    {
        return BitConverter.ToInt16(inputData, startIndex);
    }

    protected override short CompressDouble(double value)
    {
        return this.DataCompressor!.CompressToShort(value);
    }

    protected override object? ConvertStoredValueToSourceValue(short storedValue)
    {
        return this.DataCompressor!.Decompress(storedValue);
    }

    /// <summary>
    /// Get the stored values mathematically relevant, replace the invalid(NaN) values with doubleNaN
    /// </summary>
    protected override double GetStoredValueAsDouble(ICollection<short> sampleValues, int index)
    {
        if (index > LastValidSourceIndex)
        {
            Logger.Error(CultureInfo.InvariantCulture, "LargeListRandDouble16: GetStoredValueAsDouble, index was bigger then lastValidSourceIndex");
        }
        // An index past the collection returns NaN; one past LastValidSourceIndex is only logged.
        if (index >= sampleValues.Count)
        {
            return NaNNumbers.NaNDouble;
        }
        var value = sampleValues.ToList()[index];
        // Returns the raw stored short as a double, not the decompressed value; only the NaN16Bits
        // marker becomes NaN.
        if (value != NaNNumbers.NaN16Bits)
        {
            return value; 
        }
        return NaNNumbers.NaNDouble;
    }
}
