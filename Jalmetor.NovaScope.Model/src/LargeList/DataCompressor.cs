/*
 * Converts doubles to compact 16- or 32-bit integer codes by a linear map and back again, and uses
 * the sentinel codes from NaNNumbers for values that cannot be stored. Compressing computes (value
 * - offset) / scale, and decompressing computes offset + scale * code, so one instance must be
 * used for both directions.
 */
namespace Jalmetor.NovaScope.Model.LargeList;

public class DataCompressor
{
    private readonly double offset;
    private readonly double scale;
    
    internal DataCompressor(double offset, double scale)
    {
        this.offset = offset;
        this.scale = scale;
    }

    public int CompressToInteger(double value)
    {
        // Casting to int truncates toward zero. For example, with offset 100 and scale 0.5, the
        // value 101.3 gives 2.6, which is stored as 2 and decompresses to 101.0. A scale of 0
        // gives infinity or NaN, and both return the sentinel.
        double compressedValue = (value - offset) / scale;
        if (compressedValue < int.MinValue || compressedValue > int.MaxValue || double.IsNaN(compressedValue))
        {
            return NaNNumbers.NaN32Bits;
        }
        
        return (int) compressedValue;
    }
    
    public short CompressToShort(double value)
    {
        double compressedValue = (value - offset) / scale;
        if (compressedValue < short.MinValue || compressedValue > short.MaxValue || double.IsNaN(compressedValue))
        {
            return NaNNumbers.NaN16Bits;
        }
        
        return (short) compressedValue;
    }

    public double CompressToDouble(double value)
    {
        return (value - offset) / scale;
    }

    public double Decompress(int value)
    {
        // The sentinel code comes back as NaN rather than passing through the linear map.
        if (value == NaNNumbers.NaN32Bits)
        {
            return NaNNumbers.NaNDouble;
        }

        return offset + scale * value;
    }

    public double Decompress(short value)
    {
        if (value == NaNNumbers.NaN16Bits)
        {
            return NaNNumbers.NaNDouble;
        }

        return offset + scale * value;
    }

    public double Decompress(double value)
    {
        if (double.IsNaN(value))
        {
            return NaNNumbers.NaNDouble;
        }

        return offset + scale * value;
    }
}
