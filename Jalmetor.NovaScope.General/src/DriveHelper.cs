/*
 * Lists drives by type and readiness, maps and unmaps network drive letters, picks free drive
 * letters and flushes drives through an external sync tool. ConnectNetworkDrive writes a temporary
 * batch script that waits and then runs net use. It runs that script hidden with a timeout and
 * turns its stderr text or exit code into an error number. DisconnectNetworkDrive calls
 * WNetCancelConnection2 directly. The letters C, D and E mark the machine's own drives:
 * IsLocalDrive checks against them, and RemovableDrives treats any fixed drive after E as
 * removable. Encryption queries go to the static EncryptedDriveManager, which must be assigned
 * before IsEncryptedDrive can report true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Helper class for device access
/// </summary>
public static class DriveHelper
{
    /// <summary>
    /// Sync does nothing when this executable is absent.
    /// </summary>
    private const string SyncExe = @"C:\OEM\sync.exe";

    /// <summary>
    /// These three letters define the machine's own drives for IsLocalDrive; E is also the cut-off
    /// above which RemovableDrives counts fixed drives as removable.
    /// </summary>
    public const char SystemDriveLetter = 'C';
    public const char ApplicationDriveLetter = 'D';
    public const char MeasurementDriveLetter = 'E';

    public const string DiskOkFilename = "DiskOkV2.txt";

    /// <summary>
    /// Stays null until assigned from outside; while null, IsEncryptedDrive returns false for every
    /// drive.
    /// </summary>
    public static EncryptedDriveManager EncryptedDriveManager;

    /// <summary>
    /// Characters rejected in values written inside double quotes in the batch script, since a
    /// quote or line break would end the quoted value or the command line.
    /// </summary>
    private static readonly char[] UnsafeQuotedScriptChars = { '"', '\r', '\n' };
    /// <summary>
    /// Stricter set for values written without quotes, such as the drive letter, where a space or
    /// the batch operators &amp;, |, &lt;, &gt;, ^ and % would split or redirect the command.
    /// </summary>
    private static readonly char[] UnsafeUnquotedScriptChars = { '"', '\r', '\n', '&', '|', '<', '>', '^', '%', ' ' };

    public static IList<DriveInfo> LocalDrives
    {
        get
        {
            // Only drives that are ready and of fixed type are kept, so removable, network, CD-ROM
            // and not-ready drives are left out.
            DriveInfo[] d = DriveInfo.GetDrives();
            IList<DriveInfo> localDrives = new List<DriveInfo>();
            foreach (DriveInfo drive in d)
            {
                if (drive != null)
                {
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                    {
                        localDrives.Add(drive);
                    }
                }
            }

            return localDrives;
        }
    }

    public static IList<DriveInfo> RemovableDrives
    {
        get
        {
            // Removable media counts, and so does any ready fixed drive lettered after E: a fixed
            // disk at F:\ is treated as removable while D:\ is not. The comparison assumes
            // uppercase drive names.
            return DriveInfo.GetDrives().Where(drive => drive.IsReady && (drive.DriveType == DriveType.Removable ||
                                                                          (drive.DriveType == DriveType.Fixed &&
                                                                           (drive.Name[0] > MeasurementDriveLetter)))).ToList();
        }
    }

    public static IList<DriveInfo> NetworkDrives
    {
        // Ready network drives only, with null entries skipped.
        get { return DriveInfo.GetDrives().Where(drive => drive != null && drive.IsReady && drive.DriveType == DriveType.Network).ToList(); }
    }

    public static IList<DriveInfo> AllDrives
    {
        get
        {
            // Ready drives of network, removable or fixed type; CD-ROM, RAM-disk and unknown types
            // are excluded.
            return DriveInfo.GetDrives().Where(drive => drive != null && drive.IsReady && (drive.DriveType == DriveType.Network ||
                                                                                           drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Fixed)).ToList();
        }
    }

    //DriveInfo/GetDrives Windows XP does not contain a Fix for showing the mounted share. So we came back to DllImport functions. 
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NETRESOURCE
    {
        /// <summary>
        /// Fields follow the Win32 NETRESOURCE order, and sequential layout keeps that order for
        /// marshalling, so they must not be reordered.
        /// </summary>
        public uint dwScope;
        public uint dwType;
        public uint dwDisplayType;
        public uint dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }

    private const uint RESOURCE_CONNECTED = 0x00000001;
    private const uint RESOURCE_GLOBALNET = 0x00000002;
    private const uint RESOURCE_REMEMBERED = 0x00000003;
    private const uint RESOURCE_RECENT = 0x00000004;
    private const uint RESOURCE_CONTEXT = 0x00000005;

    private const uint RESOURCETYPE_ANY = 0x00000000;
    private const uint RESOURCETYPE_DISK = 0x00000001;
    private const uint RESOURCETYPE_PRINT = 0x00000002;
    private const uint RESOURCETYPE_RESERVED = 0x00000008;
    private const uint RESOURCETYPE_UNKNOWN = 0xFFFFFFFF;

    private const uint RESOURCEDISPLAYTYPE_GENERIC = 0x00000000;
    private const uint RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001;
    private const uint RESOURCEDISPLAYTYPE_SERVER = 0x00000002;
    private const uint RESOURCEDISPLAYTYPE_SHARE = 0x00000003;
    private const uint RESOURCEDISPLAYTYPE_FILE = 0x00000004;
    private const uint RESOURCEDISPLAYTYPE_GROUP = 0x00000005;
    private const uint RESOURCEDISPLAYTYPE_NETWORK = 0x00000006;
    private const uint RESOURCEDISPLAYTYPE_ROOT = 0x00000007;
    private const uint RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008;
    private const uint RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009;
    private const uint RESOURCEDISPLAYTYPE_TREE = 0x0000000A;

    private const uint RESOURCEUSAGE_CONNECTABLE = 0x00000001;
    private const uint RESOURCEUSAGE_CONTAINER = 0x00000002;
    private const uint RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004;
    private const uint RESOURCEUSAGE_SIBLING = 0x00000008;
    private const uint RESOURCEUSAGE_ATTACHED = 0x00000010;
    private const uint RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED);
    private const uint RESOURCEUSAGE_RESERVED = 0x80000000;

    [DllImport("mpr.dll")]
    private static extern int WNetAddConnection2(ref NETRESOURCE networkResource,
        string password, string userName, int flags);

    /// <summary>
    /// Cancels the connection for a local name such as "F:"; it returns 0 on success or a Win32
    /// error code, and a non-zero force argument drops the connection even with open files.
    /// </summary>
    [DllImport("mpr.dll")]
    private static extern int WNetCancelConnection2(string localName, uint flags,
        int force);

    private const int CONNECT_UPDATE_PROFILE = 0x00000001;
    private const int CONNECT_UPDATE_RECENT = 0x00000002;
    private const int CONNECT_TEMPORARY = 0x00000004;
    private const int CONNECT_INTERACTIVE = 0x00000008;
    private const int CONNECT_PROMPT = 0x00000010;
    private const int CONNECT_REDIRECT = 0x00000080;
    private const int CONNECT_CURRENT_MEDIA = 0x00000200;
    private const int CONNECT_COMMANDLINE = 0x00000800;
    private const int CONNECT_CMD_SAVECRED = 0x00001000;
    private const int CONNECT_CRED_RESET = 0x00002000;

    /// <summary>
    /// Returns 0 or the net use error or exit code when the script completes. It returns -1 for
    /// rejected characters or any exception, and -2 when the script does not finish in time.
    /// networkPath must be non-empty, and one trailing backslash is removed, e.g. \\srv\share\
    /// becomes \\srv\share.
    /// </summary>
    public static int ConnectNetworkDrive(string driveLetter, string networkPath, string userName, string password, bool isDhcp)
    {
        // trim networkpath
        if (networkPath.Substring(networkPath.Length - 1, 1) == @"\")
            networkPath = networkPath.Substring(0, networkPath.Length - 1);

        // Disconnect if connected already
        bool mapped = IsDriveMapped(driveLetter);
        // Any existing drive with this letter is force-disconnected first, so net use does not
        // meet a letter already in use.
        if (mapped)
            DisconnectNetworkDrive(driveLetter, true);

        int  errorCode;
        string? netUseScript = null;
        try
        {
            // Checked before anything is written, so a rejected value leaves no script behind;
            // netUseScript is still null then, so the finally block has nothing to delete.
            if (!IsSafeForScript(driveLetter, UnsafeUnquotedScriptChars) || !IsSafeForScript(networkPath, UnsafeQuotedScriptChars)
                || !IsSafeForScript(userName, UnsafeQuotedScriptChars) || !IsSafeForScript(password, UnsafeQuotedScriptChars))
            {
                Logger.Error("DriveHelper.ConnectNetworkDrive: connection data contains characters not allowed in the script");
                return -1;
            }

            netUseScript = Path.GetTempPath() + "mount.bat";
            StreamWriter streamWriter = new StreamWriter(netUseScript, false);
            // Static addressing waits 5 seconds before net use and DHCP waits none; the process
            // timeout adds 10 seconds, giving 15 or 10 seconds in total.
            int waitTime = isDhcp ? 0 : 5;
            string scriptContent = string.Empty;
            scriptContent += $"timeout /t {waitTime} /nobreak\r\n";
            // Percent signs are doubled because a batch file expands %name% as a variable, while
            // %% yields a literal %. A null user name or password is written as an empty quoted
            // string.
            scriptContent += $"net use {driveLetter}: \"{EscapeForScript(networkPath)}\" /user:\"{EscapeForScript(userName)}\" \"{EscapeForScript(password)}\"";
            streamWriter.WriteLine(scriptContent);
            streamWriter.Close();
            streamWriter.Dispose();

            string scriptContentToLog = string.Empty;
            scriptContentToLog += $"timeout /t {waitTime} /nobreak\r\n";
            // Only the logged copy hides the password; the script file on disk holds it in clear
            // text until it is deleted in the finally block below.
            scriptContentToLog += $"net use {driveLetter}: \"{networkPath}\" /user:\"{userName}\" \"********\"";
            Logger.Info(string.Format(CultureInfo.InvariantCulture, "DriveHelper: \r\n{0}", scriptContentToLog));

            // Both output files use fixed names in the temp folder; only the error file is read
            // back.
            var errOutTempFile = Path.GetTempPath() + "errOut.txt";
            var stdOutTempFile = Path.GetTempPath() + "stdOut.txt";
            // The redirection text is passed as the script's arguments, and the window stays
            // hidden.
            ProcessStartInfo startInfo = new(netUseScript, $" 1> \"{stdOutTempFile}\" 2> \"{errOutTempFile}\"") { WindowStyle = ProcessWindowStyle.Hidden };

            var netUseProcess = new Process();
            netUseProcess.StartInfo = startInfo;
            netUseProcess.Start();
            // The limit is waitTime plus 10 seconds, in milliseconds, e.g. (5 + 10) * 1000 = 15000
            // for a static address.
            if (!netUseProcess.WaitForExit((waitTime + 10) * 1000))
            {
                errorCode = -2;

                // A failure to kill is only logged; errorCode stays -2 either way.
                try
                {
                    netUseProcess.Kill();
                    netUseProcess.WaitForExit(5000);
                    netUseProcess.Close();
                    netUseProcess.Dispose();

                    Logger.Info(CultureInfo.InvariantCulture, "DriveHelper.ConnectNetworkDrive: net use timed out, killed succesfully");
                }
                catch (Win32Exception x)
                {
                    Logger.Info(CultureInfo.InvariantCulture, "DriveHelper.ConnectNetworkDrive: net use timed out, but unable to kill: {0}", x.Message);
                }
            }
            else
            {
                // The parameterless wait follows the timed one so the process has fully exited
                // before ExitCode and the error file are read.
                netUseProcess.WaitForExit();
                StreamReader errStream = new StreamReader(errOutTempFile);
                string errOut = errStream.ReadToEnd();
                errStream.Close();
                errStream.Dispose();
                Logger.Info(string.Format(CultureInfo.InvariantCulture, "DriveHelper.ConnectNetworkDrive: errOut = {0}", errOut));

                // The first "error N" in stderr wins over the exit code, so "System error 53 has
                // occurred." yields 53; without such text the process exit code is returned.
                var regex = new Regex(@"error (\d+)", RegexOptions.Compiled);
                var regexMatch = regex.Match(errOut);
                if (regexMatch != null && regexMatch.Success)
                {
                    var regexMatchGroups = regexMatch.Groups;
                    if ((regexMatchGroups != null) && (regexMatchGroups.Count > 1))
                        errorCode = int.Parse(regexMatch.Groups[1].Value);
                    else
                        errorCode = netUseProcess.ExitCode;
                }
                else
                    errorCode = netUseProcess.ExitCode;
            }
        }
        catch (Exception x)
        {
            // Any exception from file or process handling maps to -1, the same code as rejected
            // input.
            Logger.Error (string.Format(CultureInfo.InvariantCulture, "DriveHelper.ConnectNetworkDrive: net use failed ({0})", x.Message));
            errorCode = -1;
        }
        finally
        {
            // Deletion errors are logged, not thrown, so they never replace the errorCode already
            // computed.
            try
            {
                if (netUseScript != null && File.Exists(netUseScript))
                    File.Delete(netUseScript);
            }
            catch (Exception x)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "DriveHelper.ConnectNetworkDrive: unable to delete script ({0})", x.Message));
            }
        }

        return errorCode;
    }

    /// <summary>
    /// Passes 0 as flags so the user profile is not updated, and maps forceDisconnect to a force
    /// argument of 1 or 0. The Win32 result is returned unchanged, with 0 meaning success.
    /// </summary>
    public static int DisconnectNetworkDrive(string driveLetter, bool forceDisconnect)
    {
        Logger.Info("DriveHelper.DisconnectNetworkDrive: remove {0}:", driveLetter);
        if (forceDisconnect)
            return WNetCancelConnection2(driveLetter + ":", 0, 1);
        else
            return WNetCancelConnection2(driveLetter + ":", 0, 0);
    }

    /// <summary>
    /// A null value counts as acceptable, since it ends up written as an empty string.
    /// </summary>
    private static bool IsSafeForScript(string? value, char[] unsafeChars)
    {
        return value == null || value.IndexOfAny(unsafeChars) < 0;
    }

    private static string? EscapeForScript(string? value)
    {
        return value?.Replace("%", "%%");
    }

    /// <summary>
    /// True when any drive of any type has the root name driveLetter plus ":\". The comparison is
    /// case-sensitive, so "F" matches F:\ but "f" does not.
    /// </summary>
    private static bool IsDriveMapped(string driveLetter)
    {
        string driveName = driveLetter + @":\";

        return DriveInfo.GetDrives().Any(drive => driveName.Equals(drive.Name));
    }

    /// <summary>
    /// Returns the first letter from F to Z that no existing drive uses, or an empty string when
    /// all 21 are taken; C, D and E are never offered. Network requests scan down from Z and others
    /// scan up from F. With F and G in use a local request gives H, and with Z in use a network
    /// request gives Y.
    /// </summary>
    public static string GetFreeDriveLetter(bool getNetworkDriveName)
    {
        string[] candidates =
        {
            "F",
            "G",
            "H",
            "I",
            "J",
            "K",
            "L",
            "M",
            "N",
            "O",
            "P",
            "Q",
            "R",
            "S",
            "T",
            "U",
            "V",
            "W",
            "X",
            "Y",
            "Z"
        };

        DriveInfo[] drives = DriveInfo.GetDrives();
        string result = string.Empty;

        // The start index and step set the direction, so local and network letters fill in toward
        // each other from opposite ends.
        int index = getNetworkDriveName ? candidates.Length - 1 : 0;
        int indexAdvance = getNetworkDriveName ? -1 : 1;
        while (index >= 0 && index < candidates.Length)
        {
            string candidate = candidates[index];
            string driveName = candidate + @":\";

            if (drives.All(drive => !driveName.Equals(drive.Name)))
            {
                result = candidate;
                break;
            }

            index += indexAdvance;
        }

        return result;
    }

    /// <summary>
    /// Decided by the letter alone, case-insensitively: only C, D and E count, whatever the drive
    /// type.
    /// </summary>
    public static bool IsLocalDrive(DriveInfo drive)
    {
        bool result = false;

        switch (char.ToUpperInvariant(drive.Name[0]))
        {
            case SystemDriveLetter:
            case ApplicationDriveLetter:
            case MeasurementDriveLetter:
                result = true;
                break;
        }

        return result;
    }

    public static bool IsNetworkDrive(DriveInfo drive)
    {
        return drive.DriveType == DriveType.Network;
    }
    public static bool IsEncryptedDrive(DriveInfo drive)
    {
        bool encrypted = false;
        if (EncryptedDriveManager != null)
        {
            encrypted = EncryptedDriveManager.IsEncryptedDrive(drive);
        }
        return encrypted;
    }

    public static bool IsDriveActive(DirectoryInfo dirInfo)
    {
        // This works if the drive is local, a mapped network share or even a mounted network share - it's very fast
        // It doesn't work if the mounted network share was mounted/mapped without drive-letter
        return Directory.Exists(dirInfo.Root.FullName);
    }

    /// <summary>
    /// Path.GetPathRoot gives an empty string for a relative path and null for null, and
    /// Directory.Exists is false for both, so such paths report inactive.
    /// </summary>
    public static bool IsDriveActive(string path)
    {
        return Directory.Exists(Path.GetPathRoot(path));
    }

    /// <summary>
    /// Does nothing when the sync executable is missing. Otherwise each distinct drive argument is
    /// passed once, joined with spaces, so "E", "E", "F" pass E and F once each.
    /// </summary>
    public static void Sync(params string[] drives)
    {
        if (File.Exists(SyncExe))
        {
            // de-duplicate drive letters
            var driveLetters = new HashSet<string>(drives);
            ProcessManager.ExecuteProcess(SyncExe, string.Join(" ", driveLetters), string.Empty, true, false, false);
        }
    }

}
