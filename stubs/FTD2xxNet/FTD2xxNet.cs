// Stand-in for the FTDI USB driver wrapper (FTD2xxNet) that the expansion board firmware updater
// uses, which is not served here. It holds only the types and members the updater calls, written
// from those callers. No FTDI device is present: the device list is empty and opening a device
// fails with FTDIException, so an update attempt ends as Failed.

namespace FTD2xxNet;

/// <summary>
/// The CBUS pins of an FTDI device.
/// </summary>
[Flags]
public enum CBusPins
{
    None = 0,
    CBUS0 = 1,
    CBUS1 = 2,
    CBUS2 = 4,
    CBUS3 = 8
}

/// <summary>
/// FTDI chip types.
/// </summary>
public enum FT_DEVICE
{
    FT_DEVICE_4232H
}

/// <summary>
/// Thrown when an FTDI device cannot be opened or driven.
/// </summary>
public class FTDIException(string message) : Exception(message);

/// <summary>
/// One FTDI device found on the USB bus.
/// </summary>
public class FT_DEVICE_INFO_NODE
{
    public FT_DEVICE DeviceType { get; init; }

    public string Description { get; init; } = string.Empty;

    public string PortName { get; init; } = string.Empty;
}

/// <summary>
/// Drives the CBUS pins of an FTDI device.
/// </summary>
public class CBusIO
{
    public IEnumerable<FT_DEVICE_INFO_NODE> GetDeviceList() => [];

    /// <summary>
    /// No FTDI device is present, so none can be opened.
    /// </summary>
    public void OpenByDescription(string description) =>
        throw new FTDIException($"No FTDI device with description '{description}' is present.");

    public void ConfigurePins(CBusPins inputs, CBusPins outputs, CBusPins high) => throw NotOpen();

    public void SetPins(CBusPins pins) => throw NotOpen();

    public void Close()
    {
    }

    private static FTDIException NotOpen() => new("The FTDI device is not open.");
}
