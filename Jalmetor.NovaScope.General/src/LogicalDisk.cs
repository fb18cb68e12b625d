using System.IO;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// The disk a path lies on: its name, and its free and total space as last read.
/// </summary>
public class LogicalDisk
{
    private const double BytesPerMb = 1024 * 1024;

    private readonly DriveInfo? drive;

    public LogicalDisk(string path)
    {
        try
        {
            drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)) ?? path);
        }
        catch (ArgumentException)
        {
            // A share without a drive letter (\\server\share) is no drive: its space stays unknown.
        }

        Refresh();
    }

    /// <summary>
    /// The volume label, or the drive itself (e.g. "F:") when it has none; null when the disk is
    /// not ready.
    /// </summary>
    public string? DriveName { get; private set; }

    /// <summary>
    /// True for the instrument's own disks.
    /// </summary>
    public bool IsLocalDisk => drive != null && DriveHelper.IsLocalDrive(drive);

    public long FreeSpaceBytes { get; private set; }

    public double FreeSpaceMb => FreeSpaceBytes / BytesPerMb;

    public double SizeMb { get; private set; }

    /// <summary>
    /// Reads the name and the space of the disk again.
    /// </summary>
    public void Refresh()
    {
        try
        {
            FreeSpaceBytes = drive?.AvailableFreeSpace ?? 0;
            SizeMb = (drive?.TotalSize ?? 0) / BytesPerMb;
            DriveName = drive == null ? null : string.IsNullOrEmpty(drive.VolumeLabel) ? drive.Name.TrimEnd('\\') : drive.VolumeLabel;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            FreeSpaceBytes = 0;
            SizeMb = 0;
            DriveName = null;
        }
    }
}
