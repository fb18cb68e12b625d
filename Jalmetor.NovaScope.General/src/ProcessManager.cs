using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Runs outside tools (sync, VeraCrypt, shutdown, printer driver tools).
/// </summary>
public static class ProcessManager
{
    /// <summary>
    /// Starts a program. A relative file name such as "VeraCrypt\VeraCrypt.exe" is found from the
    /// current folder, which the application sets to its own.
    /// </summary>
    /// <param name="fileName">The program to run.</param>
    /// <param name="arguments">Its command line arguments.</param>
    /// <param name="workingDirectory">Its working folder; empty keeps the current one.</param>
    /// <param name="waitForExit">Wait until the program has ended.</param>
    /// <param name="showWindow">Show the program's window; otherwise it runs hidden.</param>
    /// <param name="useShellExecute">Start it through the Windows shell, which lets a tool such as
    /// VeraCrypt ask for the rights it needs.</param>
    /// <returns>The exit code after a wait, 0 without a wait, -1 if it could not be started.</returns>
    public static int ExecuteProcess(string fileName, string arguments, string workingDirectory = "", bool waitForExit = false,
        bool showWindow = false, bool useShellExecute = false)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments)
        {
            WorkingDirectory = workingDirectory,
            UseShellExecute = useShellExecute,
            CreateNoWindow = !showWindow,
            WindowStyle = showWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden,
        };

        try
        {
            using var process = Process.Start(startInfo);
            if (process == null || !waitForExit)
            {
                return 0;
            }

            process.WaitForExit();
            return process.ExitCode;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or IOException)
        {
            Logger.Error(CultureInfo.InvariantCulture, "ProcessManager: cannot run '{0}': {1}", fileName, e.Message);
            return -1;
        }
    }
}

/// <summary>
/// Information about the program's own process.
/// </summary>
public static class ProcessHelper
{
    /// <summary>
    /// The name of this process, as the performance counters name its instance.
    /// </summary>
    public static string GetNovaProcessName() => Process.GetCurrentProcess().ProcessName;
}

/// <summary>
/// Runs a command line tool, e.g. the printer driver's PDF print tool.
/// </summary>
public class ShellCmdExecuter
{
    /// <param name="command">The tool, possibly quoted.</param>
    /// <param name="arguments">Its arguments.</param>
    /// <param name="waitForExit">Wait until the tool has ended.</param>
    public ShellCmdExecuter(string command, string arguments, bool waitForExit)
    {
        ProcessManager.ExecuteProcess(command.Trim('"'), arguments, string.Empty, waitForExit);
    }
}
