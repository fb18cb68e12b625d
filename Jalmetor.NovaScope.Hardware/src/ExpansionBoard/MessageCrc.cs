using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

/// <summary>
/// Check byte of a message on the expansion board link, taken over index, id and data: CRC-8 with
/// polynomial x^8 + x^2 + x + 1 (0x07), starting at 0.
/// </summary>
internal static class MessageCrc
{
    private const byte Polynomial = 0x07;

    public static byte CreateCrc(Collection<byte> data)
    {
        byte crc = 0;
        foreach (byte value in data)
        {
            crc ^= value;
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ Polynomial) : (byte)(crc << 1);
            }
        }

        return crc;
    }
}
