using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Notices drives being inserted and removed, and whether a USB mouse is connected, through the
/// Windows management events. Where these are not available no drive events are raised.
/// </summary>
public sealed class DeviceDetection : IDisposable
{
    private static readonly Lazy<DeviceDetection> LazyInstance = new(() => new DeviceDetection());

    /// <summary>
    /// Event types of Win32_VolumeChangeEvent.
    /// </summary>
    private const int DeviceArrival = 2;
    private const int DeviceRemoval = 3;

    private ManagementEventWatcher? volumeWatcher;

    private DeviceDetection()
    {
        try
        {
            volumeWatcher = new ManagementEventWatcher(new WqlEventQuery(
                $"SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = {DeviceArrival} OR EventType = {DeviceRemoval}"));
            volumeWatcher.EventArrived += OnVolumeChanged;
            volumeWatcher.Start();
        }
        catch (Exception e) when (e is ManagementException or COMException or PlatformNotSupportedException or UnauthorizedAccessException)
        {
            Logger.Error(CultureInfo.InvariantCulture, "DeviceDetection: drive events are not available: {0}", e.Message);
            volumeWatcher?.Dispose();
            volumeWatcher = null;
        }
    }

    public event EventHandler<DriveDetectionEventArgs>? DriveInserted;

    public event EventHandler<DriveDetectionEventArgs>? DriveRemoved;

    public static DeviceDetection Instance => LazyInstance.Value;

    /// <summary>
    /// True when a pointing device on the USB bus is connected; its device id names a USB vendor,
    /// e.g. "HID\VID_046D&amp;PID_C077\...".
    /// </summary>
    public bool IsUsbMousePresent
    {
        get
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT PNPDeviceID FROM Win32_PointingDevice");
                using var devices = searcher.Get();
                return devices.Cast<ManagementBaseObject>().Any(device =>
                    (device["PNPDeviceID"] as string)?.Contains("VID_", StringComparison.OrdinalIgnoreCase) == true);
            }
            catch (Exception e) when (e is ManagementException or COMException or PlatformNotSupportedException or UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public void Dispose()
    {
        volumeWatcher?.Stop();
        volumeWatcher?.Dispose();
        volumeWatcher = null;
    }

    private void OnVolumeChanged(object sender, EventArrivedEventArgs e)
    {
        // DriveName is e.g. "F:".
        if (e.NewEvent["DriveName"] is string { Length: > 0 } driveName)
        {
            var args = new DriveDetectionEventArgs(char.ToUpperInvariant(driveName[0]));
            var eventType = Convert.ToInt32(e.NewEvent["EventType"], CultureInfo.InvariantCulture);
            (eventType == DeviceArrival ? DriveInserted : DriveRemoved)?.Invoke(this, args);
        }
    }
}

/// <summary>
/// The drive that was inserted or removed.
/// </summary>
public class DriveDetectionEventArgs : EventArgs
{
    public DriveDetectionEventArgs(char driveLetter)
    {
        DriveLetter = driveLetter;
    }

    public char DriveLetter { get; }
}
