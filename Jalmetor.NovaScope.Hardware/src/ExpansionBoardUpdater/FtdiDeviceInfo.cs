using FTD2xxNet;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater;

/// <summary>
/// Details of a FTDI device.
/// </summary>
public class FtdiDeviceInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FtdiDeviceInfo"/> class.
    /// </summary>
    /// <param name="node"><see cref="FT_DEVICE_INFO_NODE"/>.</param>
    public FtdiDeviceInfo(FT_DEVICE_INFO_NODE node)
    {
        // Keeps only the type suffix, e.g. FT_DEVICE_4232H becomes 4232H, which FindUploadComPort
        // matches against.
        DeviceType = node.DeviceType.ToString().Replace(@"FT_DEVICE_", string.Empty);
        Description = node.Description;
        PortName = node.PortName;
    }

    /// <summary>
    /// Gets device type of the USB device.
    /// </summary>
    public string DeviceType { get; }

    /// <summary>
    /// Gets device description of the USB device.
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Gets port name of the USB device.
    /// </summary>
    public string PortName { get; }
}
