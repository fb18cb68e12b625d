/*
 * Manages encrypted container files at the root of removable drives by running the encryption
 * tool's command-line programs to create, mount and dismount them. mountedContainers maps each
 * container's drive root to the letter it was mounted at. Every operation starts the tool, blocks
 * until no tool process runs, checks DriveInfo for the expected letter, updates the map and raises
 * MountChangedEvent. The constructor subscribes to DeviceDetection, so an inserted drive raises a
 * change notification and a removed drive's container is dismounted and forgotten. Dispose
 * dismounts everything, unsubscribes and disposes the DeviceDetection instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Jalmetor.NovaScope.General;

public class EncryptedDriveManager : IDisposable
{
    /// <summary>
    /// 1024 * 1024, used to turn a file length in bytes into whole megabytes.
    /// </summary>
    private const int BytesToMegabytes = 1048576;

    private const string ContainerName = @"NovaScopeEncryptedDrive";
    private const string ContainerFileExtension = "nce";
    private const string ContainerFileName = @"NovaScopeEncryptedDrive.nce";

    private const string CreateString = @"VeraCrypt\VeraCrypt Format.exe";
    /// <summary>
    /// Placeholders are {0} the quoted container path, {1} the size in megabytes and {2} the quoted
    /// password; the volume uses AES with SHA-512 and a FAT file system.
    /// </summary>
    private const string CreateParameterString = @"/create {0} /size {1}M /password {2} /encryption AES /hash sha512 /filesystem FAT /silent";

    private const string MountUnmountString = @"VeraCrypt\VeraCrypt.exe";
    /// <summary>
    /// {0} is a bare drive letter such as Z, {1} the quoted container path and {2} the quoted
    /// password.
    /// </summary>
    private const string MountParameterString = @"/quit /hash sha512 /letter {0} /volume {1} /password {2} /mountoption removable /silent";
    private const string UnmountParameterString = @"/quit /dismount {0} /force /silent";

    /// <summary>
    /// Key is the drive root holding the container, e.g. F:\, and the value is the bare letter it
    /// was mounted at, e.g. Z.
    /// </summary>
    private readonly Dictionary<string, string> mountedContainers;

    /// <summary>
    /// Starts with an empty handler so Invoke works with no subscribers.
    /// </summary>
    public event EventHandler MountChangedEvent = delegate { };

    public EncryptedDriveManager()
    {
        mountedContainers = new Dictionary<string, string>();
        DeviceDetection.Instance.DriveInserted += DriveInsertedEventHandler;
        DeviceDetection.Instance.DriveRemoved += DriveRemovedEventHandler;
    }

    public List<string> AvailableDrives => DriveHelper.RemovableDrives.Select(d => d.Name).ToList();

    /// <summary>
    /// Removable drives whose root holds the container file and that are not already keys in the
    /// map.
    /// </summary>
    private List<string> UnmountedDrives => AvailableDrives.Where(n => (!mountedContainers.Keys.Contains(n)) && DoesContainerExist(n)).ToList();

    public bool HasMountedContainers => mountedContainers.Count > 0;

    public bool HasUnmountedContainers => UnmountedDrives.Count > 0;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public bool Mount(string password)
    {
        bool rc = true;     // return code
        // Scan all the containers and mount only those that are not already mounted
        foreach (var containerLocation in UnmountedDrives)
        {
            // Takes the highest free letter, scanning down from Z.
            var mountedDriveName = DriveHelper.GetFreeDriveLetter(true);
            var arguments = string.Format(MountParameterString, mountedDriveName, QuoteArgument(GetContainerFilePath(containerLocation)), QuoteArgument(password));
            ProcessManager.ExecuteProcess(MountUnmountString, arguments, string.Empty, true, false, true);
            BlockWhileBusy();

            // Check if the drive has been actually mounted
            bool ismount = DriveInfo.GetDrives().Any(d => d.Name.StartsWith(mountedDriveName));
            if (ismount)
                mountedContainers.Add(containerLocation, mountedDriveName);
            else
                rc = false;
        }

        // Raised even when nothing needed mounting.
        OnMountChangedEvent();
        return rc;
    }

    public bool Mount(string containerLocation, string password)
    {
        bool rc = false;     // return code
        // An already mounted location returns false without starting the tool.
        if (!mountedContainers.Keys.Contains(containerLocation))
        {
            var mountedDriveName = DriveHelper.GetFreeDriveLetter(true);
            var arguments = string.Format(MountParameterString, mountedDriveName, QuoteArgument(GetContainerFilePath(containerLocation)), QuoteArgument(password));
            ProcessManager.ExecuteProcess(MountUnmountString, arguments, string.Empty, true, false, true);
            BlockWhileBusy();

            // Check if the drive has been actually mounted
            rc = DriveInfo.GetDrives().Any(d => d.Name.StartsWith(mountedDriveName));
            if (rc)
                mountedContainers.Add(containerLocation, mountedDriveName);
        }

        OnMountChangedEvent();
        return rc;
    }

    public bool Unmount()
    {
        bool rc = true;     // return code
        var removedContainers = new List<string>();

        // Entries are not removed while enumerating, since changing a Dictionary during
        // enumeration throws; successes are collected and removed after the loop.
        foreach ((string container, string drive) in mountedContainers)
        {
            var dismountArgs = string.Format(UnmountParameterString, drive);
            ProcessManager.ExecuteProcess(MountUnmountString, dismountArgs, string.Empty, true, false, true);
            BlockWhileBusy();

            // Check if the drive has been actually unmounted
            bool dismount = !DriveInfo.GetDrives().Any(d => d.Name.StartsWith(drive));
            if (dismount)
                removedContainers.Add(container);
            else
                rc = false;
        }

        // If every dismount succeeded the map is cleared; otherwise only confirmed dismounts leave
        // it, so failed ones stay listed as mounted.
        if (rc)
        {
            mountedContainers.Clear();
        }
        else
        {
            foreach (var key in removedContainers)
                mountedContainers.Remove(key);
        }

        OnMountChangedEvent();
        return rc;
    }

    public bool Unmount(string containerLocation)
    {
        bool rc = false;     // return code
        if (mountedContainers.TryGetValue(containerLocation, out string? drive))
        {
            var dismountArgs = string.Format(UnmountParameterString, drive);
            ProcessManager.ExecuteProcess(MountUnmountString, dismountArgs, string.Empty, true, false, true);
            BlockWhileBusy();

            // Check if the drive has been actually unmounted
            rc = !DriveInfo.GetDrives().Any(d => d.Name.StartsWith(drive));
            if (rc)
                mountedContainers.Remove(containerLocation);
        }

        OnMountChangedEvent();
        return rc;
    }

    /// <summary>
    /// Success is judged only by the container file existing once the tool has finished.
    /// </summary>
    public bool Create(string containerLocation, int containerSizeInMb, string password)
    {
        var containerFile = GetContainerFilePath(containerLocation);
        var arguments = string.Format(CreateParameterString, QuoteArgument(containerFile), containerSizeInMb, QuoteArgument(password));
        ProcessManager.ExecuteProcess(CreateString, arguments, string.Empty, true, false, true);
        BlockWhileBusy();
        OnMountChangedEvent();
        return File.Exists(containerFile);
    }

    public int GetContainerSize(string containerLocation)
    {
        int size = -1;
        var containerFile = GetContainerFilePath(containerLocation);
        if (File.Exists(containerFile))
        {
            var fileInfo = new FileInfo(containerFile);
            // Integer division truncates, e.g. 1,572,864 bytes gives 1; a missing file returns -1.
            size = (int)(fileInfo.Length / BytesToMegabytes);
        }
        return size;
    }

    public bool DoesContainerExist(string containerLocation)
    {
        return !string.IsNullOrEmpty(containerLocation) && File.Exists(Path.Combine(containerLocation, ContainerFileName));
    }

    public bool IsContainerMounted(string containerLocation)
    {
        return mountedContainers.Keys.Contains(containerLocation);
    }

    public bool IsEncryptedDrive(DriveInfo driveInfo)
    {
        return mountedContainers.Values.Contains(driveInfo.Name.Replace(":", string.Empty).Replace(@"\", string.Empty));
    }

    private string GetContainerFilePath(string containerLocation)
    {
        return Path.Combine(containerLocation, ContainerFileName);
    }

    /// <summary>
    /// Wraps the value in quotes for a Windows command line. Backslashes before a quote are doubled
    /// plus one, trailing backslashes are doubled and all others stay. For example, a"b\ becomes
    /// "a\"b\\", and null yields "".
    /// </summary>
    private static string QuoteArgument(string? value)
    {
        var builder = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char c in value ?? string.Empty)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }

            builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            builder.Append(c);
            backslashes = 0;
        }

        builder.Append('\\', backslashes * 2);
        builder.Append('"');
        return builder.ToString();
    }

    /// <summary>
    /// Polls every 100 ms with no time limit, and also waits on tool processes not started by this
    /// class.
    /// </summary>
    private void BlockWhileBusy()
    {
        // Don't allow any other action until the current action by the encryption software is finished
        while (Process.GetProcessesByName("VeraCrypt").Length != 0
            || Process.GetProcessesByName("VeraCrypt Format").Length != 0)
        {
            Thread.Sleep(100);
        }
    }

    private void OnMountChangedEvent()
    {
        MountChangedEvent.Invoke(this, EventArgs.Empty);
    }

    private void DriveInsertedEventHandler(object? sender, DriveDetectionEventArgs e)
    {
        OnMountChangedEvent();
    }

    private void DriveRemovedEventHandler(object? sender, DriveDetectionEventArgs e)
    {
        string driveText = e.DriveLetter.ToString() + ":\\";    // DriveInfo.Name property returns something like "E:\"
        if (IsContainerMounted(driveText))
        {
            Unmount(driveText);
            // If the dismount attempt failed, the entry is removed anyway so the map does not keep
            // a drive that is gone.
            if (IsContainerMounted(driveText))
                mountedContainers.Remove(driveText);
        }

        OnMountChangedEvent();
    }

    /// <summary>
    /// Dismounts first while the map is still intact, then detaches both handlers before disposing
    /// the shared DeviceDetection instance.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            Unmount();  // End the decryption of the containers
            DeviceDetection.Instance.DriveInserted -= DriveInsertedEventHandler;
            DeviceDetection.Instance.DriveRemoved -= DriveRemovedEventHandler;
            DeviceDetection.Instance.Dispose();
        }
    }
}
