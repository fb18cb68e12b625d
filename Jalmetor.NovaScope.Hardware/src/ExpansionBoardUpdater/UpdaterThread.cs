/*
 * Flashes expansion board firmware on a separate thread and reports progress through UpdateState.
 * Start sets Started and starts the thread. Run finds the upload COM port among FTDI devices,
 * resets the microcontroller into ISP mode through FtdiIoController, picks a firmware file from
 * the stored NibpmType setting, runs lpc21isp through cmd, and then resets the microcontroller
 * back to normal mode. Each state assignment logs and raises UpdateStateChanged on the thread that
 * made it, which is the worker thread for every state except the first Started.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using FTD2xxNet;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater;

/// <summary>
/// Performs an update in a separate thread.
/// </summary>
public class UpdaterThread
{
    private readonly Thread thread;

    private EUpdateState updateState;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdaterThread"/> class.
    /// </summary>
    public UpdaterThread()
    {
        updateState = EUpdateState.NotStarted;

        // The thread is created once, here, so Start can be called only once; starting a Thread a
        // second time throws.
        thread = new Thread(Run);
    }

    /// <summary>
    /// Signals that the update state changed.
    /// </summary>
    public event EventHandler<UpdateStateEventArgs> UpdateStateChanged = (_, _) => { };

    /// <summary>
    /// Gets or sets the update state.
    /// </summary>
    public EUpdateState UpdateState
    {
        get => updateState;

        // Raises the event on every assignment, even when the value does not change, as when
        // Started is set by Start and again by Run.
        set
        {
            updateState = value;

            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardUpdater.UpdaterThread enters state {updateState.ToString()}");

            OnUpdateStateChanged();
        }
    }

    /// <summary>
    /// Start updating the expansion board firmware.
    /// </summary>
    public void Start()
    {
        UpdateState = EUpdateState.Started;

        thread.Start();
    }

    /// <summary>
    /// Update the expansion board firmware using a separate thread.
    /// </summary>
    private void Run()
    {
        var uploadPort = FindUploadComPort();

        // An empty port name means no matching FTDI device was found. The microcontroller is not
        // touched in that case.
        if (string.IsNullOrEmpty(uploadPort))
        {
            UpdateState = EUpdateState.Failed;

            Logger.Error(CultureInfo.InvariantCulture, "ExpansionBoardUpdater.UpdaterThread failed to find COM port for uploading firmware");

            return;
        }

        Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardUpdater.UpdaterThread found COM port {uploadPort} for uploading firmware");

        FtdiIoController ftdiController;

        try
        {
            // Opening the CBus device by description and the ISP reset both raise FTDIException on
            // failure, which ends the update as Failed.
            ftdiController = FtdiIoController.CreateByDescription("External/uC");

            ftdiController.Reset(true);
        }
        catch (FTDIException)
        {
            UpdateState = EUpdateState.Failed;

            Logger.Error(CultureInfo.InvariantCulture, "ExpansionBoardUpdater.UpdaterThread failed to put microcontroller into isp mode");

            return;
        }

        UpdateState = EUpdateState.Started;

        Logger.Info(CultureInfo.InvariantCulture,"ExpansionBoardUpdater.UpdaterThread put microcontroller into isp mode");

        string nibpmType;

        try
        {
            // The NibpmType name selects the firmware file. If the setting cannot be read, the
            // microcontroller is taken out of ISP mode before returning.
            nibpmType = SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult").NibpmType.ToString();
        }
        catch (Exception ex)
        {
            UpdateState = EUpdateState.Failed;

            Logger.Error(ex, "ERROR: ");

            Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardUpdater.UpdaterThread failed to update microcontroller");

            ftdiController.Reset(false);

            return;
        }

        Logger.Info(CultureInfo.InvariantCulture, $"nibpmType {nibpmType}");

        // Builds a relative command line. For example, NibpmType X selects
        // ExpansionBoardFirmware\ExpansionBoard_X.bin, followed by the upload port and two numeric
        // arguments. The paths resolve against the working directory set below.
        var cmd = @"ExpansionBoardUpdater\Drivers\lpc21isp.exe -wipe -bin ExpansionBoardFirmware\ExpansionBoard_" + nibpmType + ".bin ";

        cmd += uploadPort;
        cmd += " 115200 14746";

        int exitCode;

        try
        {
            var processInfo = new ProcessStartInfo("cmd", "/c " + cmd )
            {
                WorkingDirectory = NovaScopeEnvironment.ApplicationRootPath
            };

            Logger.Info(
                CultureInfo.InvariantCulture,
                $"ExpansionBoardUpdater.UpdaterThread working directory {processInfo.WorkingDirectory ?? string.Empty}");

            Logger.Info(
                CultureInfo.InvariantCulture,
                $"ExpansionBoardUpdater.UpdaterThread cmd: {cmd}");

            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;

            var process = new Process()
            {
                StartInfo = processInfo
            };

            process.Start();
            // Both streams are read asynchronously before WaitForExit. This keeps a child process
            // that fills a redirected pipe from stalling while this thread waits for it to exit.
            var standardOutput = process.StandardOutput.ReadToEndAsync();
            var standardError = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            exitCode = process.ExitCode;

            // A non-zero exit code means the tool failed, and the update is reported as Failed.
            Logger.Info(
                CultureInfo.InvariantCulture,
                $"ExpansionBoardUpdater.UpdaterThread update result code {process.ExitCode}");

            Logger.Info(
                CultureInfo.InvariantCulture,
                $"ExpansionBoardUpdater.UpdaterThread update std output: {standardOutput.Result}");

            Logger.Info(
                CultureInfo.InvariantCulture,
                $"ExpansionBoardUpdater.UpdaterThread update std error : {standardError.Result}");
        }
        catch
        {
            // Any failure to start or run the process ends as Failed, after the microcontroller is
            // taken out of ISP mode.
            UpdateState = EUpdateState.Failed;

            Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardUpdater.UpdaterThread failed to update microcontroller");

            ftdiController.Reset(false);

            return;
        }

        // ISP mode is left before the result is reported, so the microcontroller restarts in
        // normal mode whether or not the upload worked.
        ftdiController.Reset(false);

        UpdateState = exitCode == 0 ? EUpdateState.Successful : EUpdateState.Failed;
    }

    /// <summary>
    /// Raise update finished event.
    /// </summary>
    private void OnUpdateStateChanged() => UpdateStateChanged(this, new(UpdateState));

    /// <summary>
    /// Find COM port to use for upgrading.
    /// </summary>
    /// <returns>COM port to use for uploading firmware.</returns>
    private static string FindUploadComPort()
    {
        // find FTDI device for upgrade
        var portName = string.Empty;

        // Takes the first matching device. DeviceType has its FT_DEVICE_ prefix removed, so it is
        // compared with "4232H", and the description must end in " B". With no match the empty
        // string is returned.
        foreach (var device in FtdiIoController.FtdiDeviceList.Where(
            device => device.DeviceType.Equals("4232H") && device.Description.EndsWith(@" B", StringComparison.Ordinal)))
        {
            portName = device.PortName;
            break;
        }

        return portName;
    }
}
