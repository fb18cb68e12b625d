/*
 * Converts doubles to and from big-endian 8-byte form by reversing the BitConverter byte order,
 * which yields big-endian on a little-endian host.
 */
using System;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

public static class ByteConverter
{
    public static double ToDouble(byte[] source, int offset)
    {
        var b = new byte[8];
        // Copying first leaves the caller's array unchanged when the bytes are reversed; it throws
        // if fewer than 8 bytes follow offset.
        Array.Copy(source, offset, b, 0, 8);
        Array.Reverse(b);
        return BitConverter.ToDouble(b, 0);
    }

    public static byte[] GetBytes(double source)
    {
        byte[] result = BitConverter.GetBytes(source);
        Array.Reverse(result);
        return result;
    }
}
