using System.IO.Ports;
using Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// A serial port of this machine, with the FTDI device behind it where there is one.
/// </summary>
public class ComPortInfo
{
    public string Name { get; private init; } = string.Empty;

    /// <summary>
    /// The FTDI device description; empty for other ports.
    /// </summary>
    public string Description { get; private init; } = string.Empty;

    public FtdiDeviceInfo? FtdiInfo { get; private init; }

    public static List<ComPortInfo> GetComPortsInfo()
    {
        List<FtdiDeviceInfo> ftdiDevices = FtdiIoController.FtdiDeviceList;
        List<ComPortInfo> ports = [];
        foreach (string name in SerialPort.GetPortNames())
        {
            FtdiDeviceInfo? ftdiInfo = ftdiDevices.Find(device => device.PortName == name);
            ports.Add(new ComPortInfo { Name = name, Description = ftdiInfo?.Description ?? string.Empty, FtdiInfo = ftdiInfo });
        }

        return ports;
    }
}
