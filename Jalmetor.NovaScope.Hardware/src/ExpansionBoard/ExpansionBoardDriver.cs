using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

internal class ExpansionBoardDriver : HwDeviceFunctionality, IExpansionBoard, IExpansionBoardUpdater
{
    private const short HardDiskFlushTimeMs = 15000;
    private readonly string firmwareVersionExpected;
    private readonly SettingReference<GeneralSystemSettings> generalSystemSettingsRef;
    private Collection<Message> messagesToSend = new();
    private FanConfiguration fanConfiguration;
    private bool isWatchdogEnabled;
    private int longWatchdogIntervalMs;
    private int longWatchdogIntervalRequestCountdown;
    private bool powerDownAck;
    private int resendTimeoutCnt;
    private int shutdownIteration;
    private int stackBufferInBytes;
    private SystemInfo systemInfo;

    public ExpansionBoardDriver (bool useStub, bool isPortapresNano = false) : base(ESignalSourceIdentifier.ExpansionBoard, useStub, isPortapresNano)
    {
        if (UseStub)
        {
            SystemInfo = new SystemInfo(true);
        }
        else
        {
            string hwExpansionBoardFirmwareFileName = @"ExpansionBoard_$NIBPM_TYPE$.version.txt";
            hwExpansionBoardFirmwareFileName = hwExpansionBoardFirmwareFileName.Replace(@"$NIBPM_TYPE$", SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>(@"DeviceIdentificationResult").NibpmType.ToString());

            if (NovaScopeEnvironment.ApplicationRootPath == null)
            {
                Logger.Error("ExpansionBoardDriver.ctor: NovaScopeEnvironment.ApplicationRootPath was null");
                throw new ArgumentException(@"ExpansionBoardDriver.ctor: NovaScopeEnvironment.ApplicationRootPath was null");
            }

            string hwExpansionBoardVersionFile = Path.Combine(NovaScopeEnvironment.ApplicationRootPath, @"ExpansionBoardFirmware", hwExpansionBoardFirmwareFileName);
            StreamReader versionFileReader = File.OpenText(hwExpansionBoardVersionFile);
            firmwareVersionExpected = string.Empty;
            // An empty file with a backup present goes on below, where the backup is restored.
            if (versionFileReader.EndOfStream && !File.Exists(hwExpansionBoardVersionFile + @".bak"))
            {
                versionFileReader.Close();
                versionFileReader.Dispose();
            }
            else
            {
                firmwareVersionExpected = versionFileReader.ReadLine();
                versionFileReader.Close();
                versionFileReader.Dispose();

                if (string.IsNullOrEmpty(firmwareVersionExpected) || firmwareVersionExpected[0] == (char)0)
                {
                    if (!File.Exists(hwExpansionBoardVersionFile + @".bak"))
                    {
                        Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: No valid version-file! No backup present.");
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: No valid version-file! Backup present, trying backup");
                        File.Copy(hwExpansionBoardVersionFile + @".bak", hwExpansionBoardVersionFile, overwrite: true);

                        versionFileReader = File.OpenText(hwExpansionBoardVersionFile);

                        if (versionFileReader.EndOfStream)
                        {
                            versionFileReader.Close();
                            versionFileReader.Dispose();
                        }
                        else
                        {
                            firmwareVersionExpected = versionFileReader.ReadLine();
                            versionFileReader.Close();
                            versionFileReader.Dispose();
                        }
                    }
                }

                Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: Microcontroller required version : {firmwareVersionExpected ?? string.Empty}");

                if (!string.IsNullOrWhiteSpace(firmwareVersionExpected) && firmwareVersionExpected[0] == '!')
                {
                    Logger.Info(CultureInfo.InvariantCulture, $@"ExpansionBoardDriver: Explicitly downloading microcontroller firmware");
                    File.Copy(hwExpansionBoardVersionFile, hwExpansionBoardVersionFile + @".bak", overwrite: true);
                    using StreamWriter outputFile = File.CreateText(hwExpansionBoardVersionFile);
                    outputFile.WriteLine(firmwareVersionExpected.Remove(0, 1));
                    outputFile.Close();
                }
            }
        }

        generalSystemSettingsRef = SettingsManager.Instance.GetSetting<GeneralSystemSettings>(@"GeneralSystemSettings");
        isWatchdogEnabled = false;

        // Initialize the fan configuration
        FanSettings fanSettings = SettingsManager.Instance.GetSettingOnly<FanSettings>(@"FanSettings");
        fanConfiguration = new FanConfiguration
        {
            Mode = fanSettings.Mode, MaxPwm = fanSettings.MaxPwm, TemperatureSetPoint = fanSettings.TemperatureSetPoint,
            TemperatureMinimum = fanSettings.TemperatureMinimum, ProportionalGain = fanSettings.ProportionalGain, IntegralGain = fanSettings.IntegralGain
        };
    }
    public SystemInfo SystemInfo
    {
        get => systemInfo;
        private set
        {
            if (value == null)
            {
                Logger.Error($"ExpansionBoardDriver.SystemInfo.set: value was null");
                return;
            }

            systemInfo = value;

            string fwVersion = string.Format(CultureInfo.InvariantCulture, "{0}", systemInfo.FirmwareVersion);
            FactorySettings.Instance.AddVersionInformation(@"Embedded firmware", fwVersion);
            FactorySettings.Instance.AddVersionInformation(@"Serial number", systemInfo.SerialNumber);
            FactorySettings.Instance.AddVersionInformation(@"Reference number", systemInfo.ReferenceNumber.ToString());
            FactorySettings.Instance.SystemSerialNumber = systemInfo.SerialNumber;

            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: system information => {systemInfo}");
#if DEBUG
            Jalmetor.NovaScope.Debug.DebugData.Instance.HwInfo.FirmwareVersion = (systemInfo.IsStub == true) ? @"Stub" : $@"{systemInfo.FirmwareVersion}";
#endif
        }
    }
    public bool ShutdownRequest { get; set; }
    public bool IsWatchdogEnabled
    {
        get
        {
            UpdateSettings();
            return generalSystemSettingsRef.Setting.EnableWatchdog == true ? isWatchdogEnabled : false;
        }
        set => isWatchdogEnabled = value;
    }
    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw => new (Array.Empty<IHwStreamSignals>());
    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw => new (Array.Empty<IHwStreamSignals>());
    public override bool IsAvailable => true;

    public override void StartDevice()
    {
        // Nothing to do here; the base-class handles this.
    }

    public override void UpdateSettings()
    {
        if (generalSystemSettingsRef.IsChanged == true)
        {
            generalSystemSettingsRef.Update();
        }
    }

    public override void StopDevice()
    {
        // Nothing to do here; the base-class handles this.
    }

    public void SoundSpeakerAlert(ESpeakerAlertTune tune, ESpeakerAlertPriority priority, bool continues)
    {
        Collection<byte> data = new ()
        {
            (byte)tune,
            (byte)priority,
            (byte)(continues ? 1 : 0)
        };
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendSpeakerControl, data));
    }

    public void SetSpeakerVolume(int volumePerc)
    {
        if (volumePerc >= 0 && volumePerc <= 100)
        {
            SetParameterValue(ESystemParam.SpeakerVolumePerc, (short)volumePerc);
        }
    }

    public void NotifyMeasurementStatus(EMeasurementStatus status) => SetParameterValue(ESystemParam.MeasurementStatus, (short)status);

    public override void ClearError()
    {
        RequestStatus(ESystemFlags.ClearEvents);
        base.ClearError();
    }

    public override bool StartingUp ()
    {
        if (systemInfo != null)
        {
            if (string.IsNullOrWhiteSpace(firmwareVersionExpected) && !UseStub)
            {
                Logger.Error($"ExpansionBoardDriver.StartingUp: firmwareVersionExpected was null");
                return false;
            }

            // Check if the expansion board has the required firmware version
            if (UseStub || systemInfo.FirmwareVersion.Equals(firmwareVersionExpected))
            {
                Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: Microcontroller installed version is as required ({firmwareVersionExpected ?? string.Empty})");
                return true;
            }
            else
            {
                UpdateSettings();

                // Firmware mismatch is ignored when updating the embedded software is disabled
                if (generalSystemSettingsRef.Setting.UpdateEmbeddedSw)
                {
                    Logger.Error(CultureInfo.InvariantCulture, firmwareVersionExpected?[0] == '!'
                        ? $"ExpansionBoardDriver: Microcontroller installed version = {systemInfo.FirmwareVersion}, required version = {firmwareVersionExpected ?? string.Empty}, forcing update."
                        : $"ExpansionBoardDriver: Microcontroller installed version ({systemInfo.FirmwareVersion}) differs from required version ({firmwareVersionExpected ?? string.Empty}), or forcing update");
                    return false;
                }
                else
                {
                    Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: Microcontroller installed version ({systemInfo.FirmwareVersion}) differs from required version ({firmwareVersionExpected ?? string.Empty}). Ignoring since ApplicationSettings.UpdateEmbeddedSw=false");
                    return true;
                }
            }
        }
        else
        {
            // Try to retrieve the version by means of a version request
            if (--resendTimeoutCnt < 0)
            {
                // nothing in return, we will retry after a few cycles
                RequestVersionInformation();

                // We need the fan configuration in order to create messages
                RequestFanConfiguration();

                // We need the relative time to sync the clock
                RequestRelativeTime();

                // set watchdog to msec as set in the general settings file
                // plus extra time because of the hard-disk flush
                Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: Set hardware WatchdogTimeoutMs {generalSystemSettingsRef.Setting.WatchdogMsec} and add {HardDiskFlushTimeMs} ms extra for hard disk flush");
                SetParameterValue(ESystemParam.WatchdogTimeoutMs, (short)(generalSystemSettingsRef.Setting.WatchdogMsec + HardDiskFlushTimeMs)); 

                // request watchdog to see if it was succesfully set
                RequestParameterValue(ESystemParam.WatchdogTimeoutMs);

                resendTimeoutCnt = 5;
            }

            return false;
        }
    }

    public override bool Run()
    {
#if DEBUG
        if (Debug.DebugData.Instance.HwInfo.CommitRequest && Debug.DebugData.Instance.HwInfo.IsModified == true)
        {
            Debug.DebugData.Instance.HwInfo.CommitRequest = false;

            // Update the fan configuration to test
            fanConfiguration = new FanConfiguration
            {
                Mode = (EFanMode)Debug.DebugData.Instance.HwInfo.FanControlMode,
                MaxPwm = (byte)Debug.DebugData.Instance.HwInfo.FanControlMaxPwm,
                TemperatureSetPoint = (byte)Debug.DebugData.Instance.HwInfo.TemperatureSetPoint,
                TemperatureMinimum = (byte)Debug.DebugData.Instance.HwInfo.TemperatureMinimum,
                ProportionalGain = Debug.DebugData.Instance.HwInfo.FanControlProportionalGain,
                IntegralGain = Debug.DebugData.Instance.HwInfo.FanControlIntegralGain
            };

            SetFanConfiguration(fanConfiguration);
        }
        else if (Debug.DebugData.Instance.HwInfo.GetRequest == true)
        {
            Debug.DebugData.Instance.HwInfo.GetRequest = false;

            // Request the current fan configuration
            RequestFanConfiguration();
        }
#endif
        // This will prevent spamming the long watch-dog interval request more than once per second
        if (--longWatchdogIntervalRequestCountdown < 0)
        {
            longWatchdogIntervalRequestCountdown = 10;

            // Request the long watch-dog interval and the buffer usage
            RequestParameterValue(ESystemParam.LongWatchdogIntervalMs);
            RequestParameterValue(ESystemParam.StackBufferInBytes);
        }

        return true;
    }

    public override bool ShuttingDown()
    {
        // pump flow expansion board status
        messagesToSend.Add(GetRequestSystemStatus());
        return shutdownIteration++ >= 3;
    }

    /// <summary>
    /// Changes the SystemInfo stored in the expansion board.
    /// </summary>
    /// <param name="serialNumber">Instrument serial number</param>
    /// <param name="refMajor">Reference major, 4 chars max.</param>
    /// <param name="refMinor">Reference minor</param>
    public void SetSystemInfo(string serialNumber, string refMajor, long refMinor)
    {
        // Precondition checks
        if (serialNumber.Length > 16)
        {
            throw new ArgumentException(@"Serial number can contain a max. of " + 16 + @" characters.", nameof(serialNumber));
        }

        if (refMajor.Length > ReferenceNumber.RefMajorSize)
        {
            throw new ArgumentException(@"Reference number major can contain a max. of " + ReferenceNumber.RefMajorSize + @" characters.", nameof(refMajor));
        }

        if (refMinor < System.UInt32.MinValue || refMinor > System.UInt32.MaxValue)
        {
            throw new ArgumentException(@"Reference number minor part exceeds defined range for UInt32.", nameof(refMinor));
        }

        List<byte> data = new List<byte>();

        // Copy the major number
        List<byte> refNumberMajor = new (Encoding.ASCII.GetBytes(refMajor));             // Maximum length is 4, so will not exceed the message size
        while (refNumberMajor.Count < ReferenceNumber.RefMajorSize)
        {
            refNumberMajor.Insert(0, 0x00);
        }

        data.AddRange(refNumberMajor);

        // Copy the minor number (MSB first)
        data.Add(((byte)(refMinor >> 24)));
        data.Add(((byte)(refMinor >> 16)));
        data.Add(((byte)(refMinor >> 8)));
        data.Add(((byte)refMinor));

        // Copy the serial number
        List<byte> snNumber = new (Encoding.ASCII.GetBytes(serialNumber));		            // Maximum length is 16, so will not exceed the message size
        while (snNumber.Count < 16)
        {
            snNumber.Add(0x00);
        }

        data.AddRange(snNumber);

        // Send message
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendVersionInfoRequest, new Collection<byte>(data)));
    }

    public virtual EHwCommandResponse Init()
    {
        shutdownIteration = 0;
        ShutdownRequest = false;

        if (systemInfo?.IsStub == false)
        {
            systemInfo = null;
        }

        return EHwCommandResponse.Success;
    }

    private void RequestVersionInformation() => messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendVersionInfoRequest));

    private void RequestParameterValue(ESystemParam parameter)
    {
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendSystemParameter, new Collection<byte> { (byte)parameter }));
    }

    private void SetParameterValue(ESystemParam parameter, short value)
    {
        // value is sent MSB first
        Collection<byte> data = new (){ (byte)parameter, (byte)((value >> 8) & 0xff), (byte)(value & 0xff) };
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendSystemParameter, data));
    }

    private void RequestFanConfiguration() => messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendFanControl));

    private void RequestStatus(ESystemFlags flags)
    {
        Collection<byte> data = new (){ (byte)flags };
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendStatusRequest, data));
    }

    public Message GetRequestSystemStatus()
    {
        byte configFlags = IsWatchdogEnabled ? (byte)ESystemFlags.EnableWatchdog : (byte)0; //put here configuration flags (bit map) e.g. enable (adaptive) watchdog timer
        Collection<byte> data = new() { configFlags };
        return new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendStatusRequest, data);
    }

    private void SetFanConfiguration(byte fanControl, byte maxPwm, byte temperatureSetPoint, byte temperatureMinimum, double proportionalGain, double integralGain)
    {
        ushort intProportionalGain = (ushort)(proportionalGain * 1000.0);
        byte msbByte = (byte)((intProportionalGain & 0xFF00) >> 8);
        byte lsbByte = (byte)(intProportionalGain & 0x00FF);
        ushort intIntegralGain = (ushort)(integralGain * 1000.0);
        byte msbIbyte = (byte)((intIntegralGain & 0xFF00) >> 8);
        byte lsbIbyte = (byte)(intIntegralGain & 0x00FF);

        Collection<byte> data = new ()
        {
            fanControl,
            maxPwm,
            temperatureSetPoint,
            temperatureMinimum,
            msbByte,
            lsbByte,
            msbIbyte,
            lsbIbyte
        };
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendFanControl, data));
    }

    private void SetFanConfiguration(FanConfiguration fanCfg)
    {
        SetFanConfiguration((byte)fanCfg.Mode, (byte)fanCfg.MaxPwm, (byte)fanCfg.TemperatureSetPoint, (byte)fanCfg.TemperatureMinimum, fanCfg.ProportionalGain, fanCfg.IntegralGain);
    }

    /// <summary>
    /// Request the expansion board for Power-down. The expansion board will acknowledge
    /// that we're ready for power-down. It will only complete power-down after the data
    /// is flushed from RAM.
    /// </summary>
    /// <returns>True when the expansion board has acknowledged that it will power-down</returns>
    public bool DoPowerDown()
    {
        UpdateSettings();

        if (generalSystemSettingsRef.Setting.ShutdownDeviceOnClose == false)
        {
            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: ShutdownDeviceOnClose is disabled, returning without powering-off!");
            return true;
        }

        if (powerDownAck == false)
        {
            // Send command to expansion board for power-down
            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: (DoPowerDown) WatchdogTimeoutMs command sent, restored Watchdog down in {generalSystemSettingsRef.Setting.WatchdogMsec}ms");
            SetParameterValue(ESystemParam.WatchdogTimeoutMs, (short)generalSystemSettingsRef.Setting.WatchdogMsec);
            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: (DoPowerDown) PowerDown command sent, powering down in {generalSystemSettingsRef.Setting.PowerDownMsec}ms");
            messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendStartStopRequest, new Collection<byte> { ((byte)EStartStopRequest.PowerDown) }));
            return false;
        }
        else
        {
            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: PowerDown command successfully sent, powering down in {generalSystemSettingsRef.Setting.PowerDownMsec}ms");
        }

        return true;
    }

    internal override void DispatchMessageFromDevice(Message message)
    {
        switch (message.SystemCommand)
        {
            case ESystemCommand.ReceiveStartStopRequest:
                HandleStartStopRequest(message);
                break;
            case ESystemCommand.ReceiveSystemParameter:
                HandleReceivedSystemParameter(message);
                break;
            case ESystemCommand.ReceiveStatus:
                HandleReceivedStatus(message);
                break;
            case ESystemCommand.ReceiveFanSettings:
                HandleReceivedFanConfiguration(message);
                break;
            case ESystemCommand.ReceiveRelativeTime: // Sync the internal clock
                SyncNewRelativeTime(message);
                break;
            case ESystemCommand.ReceiveVersionInfo:
                HandleReceivedVersionInformation(message);
                break;
        }
    }

    protected override void DispatchUnhandledMessageFromDevice(Message message)
    {
        // Do nothing
    }

    internal override ReadOnlyCollection<Message> GetMessagesToBeSentToDevice()
    {
        ReadOnlyCollection<Message> copy = new (messagesToSend);
        messagesToSend = new Collection<Message>();
        return copy;
    }

    internal void RequestRelativeTime()
    {
        Collection<byte> data = new ();
        messagesToSend.Add(new Message(ESignalSourceIdentifier.ExpansionBoard, (byte)ESystemCommand.SendRelativeTimeRequest, data));
    }

    private void HandleReceivedSystemParameter(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error($"ExpansionBoardDriver.HandleReceivedSystemParameter: message.MessageData was null");
            return;
        }

        // First byte contains parameter
        ESystemParam param = (ESystemParam)message.MessageData[0];
        switch (param)
        {
            case ESystemParam.WatchdogTimeoutMs:
                int watchDog = (message.MessageData[1] << 8) + message.MessageData[2];
                Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: watchdog interval set to {watchDog}ms including {HardDiskFlushTimeMs}ms flush disk time");
                break;
            case ESystemParam.LongWatchdogIntervalMs:
                int longWatchdog = (message.MessageData[1] << 8) + message.MessageData[2];
                if (longWatchdogIntervalMs != longWatchdog)
                {
                    Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: long watchdog interval of {longWatchdog}ms occurred");
                    longWatchdogIntervalMs = longWatchdog;
                }
                break;
            case ESystemParam.PowerDownTimeoutMs:
                int powerDown = (message.MessageData[1] << 8) + message.MessageData[2];
                Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: power-down timeout set to {powerDown}ms");
                break;
            case ESystemParam.StackBufferInBytes:
                int stack = (message.MessageData[1] << 8) + message.MessageData[2];
                if (stackBufferInBytes != stack)
                {
                    if (stack > 0)
                    {
                        Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: expansion board stack buffer = {stack} bytes");
                    }
                    else
                    {
                        Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: expansion board stack overflow!!!");
                    }

                    stackBufferInBytes = stack;
                }
                break;
            default:
                break;
        }
    }

    private void HandleReceivedStatus(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error($"ExpansionBoardDriver.HandleReceivedStatus: message.MessageData was null");
            return;
        }

        if (HwTimeConverter is not Hardware.HwTimeConverter)
        {
            Logger.Error($"ExpansionBoardDriver.HandleReceivedStatus: HandleStatusData was not HwTimeConverter");
            return;
        }

        // Signal the device that communication works
        CommunicationStatus = EHwCommunicationStatus.Ok;

        ExpansionBoardStatus status = new (this, HwTimeConverter.CurrentAbsoluteTime(), CommunicationStatus, message.MessageData);
        StatusList.PushStatusData(status);

        if (status.HeartbeatTimeout == true)
        {
            SystemCounters.Instance.Get(@"HeartBeatTimeout")?.Increment();

            // Log heart-beat send to the hardware device
            Logger.Info(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: expansion-board detected a heart-beat timeout, and will restart on the next message");

            // Need to restart the expansion-board hardware
            RequestStatus(ESystemFlags.ClearEvents);
        }

#if DEBUG
        Debug.DebugData.Instance.HwInfo.SetExpansionBoardStatus(message.MessageData);
#endif
    }

    private void HandleReceivedFanConfiguration(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error($"ExpansionBoardDriver.HandleReceivedFanConfiguration: message.MessageData was null");
            return;
        }

        FanConfiguration latestFanConfig = new (message.MessageData);
        Logger.Info(CultureInfo.InvariantCulture,$"ExpansionBoardDriver: fan configuration: {latestFanConfig}");
        if (latestFanConfig.Equals(fanConfiguration) == false && IsPortapresNano == false)
        {
            // Request new fan configuration when previous is not valid anymore
            Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoardDriver: requesting new fan configuration: " + fanConfiguration);
            SetFanConfiguration(fanConfiguration);
        }
#if DEBUG
        Debug.DebugData.Instance.HwInfo.SetFanSettings(message.MessageData);
#endif
    }

    private void HandleReceivedVersionInformation(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error($"ExpansionBoardDriver.HandleReceivedVersionInformation: message.MessageData was null");
            return;
        }

        // Store the system information in the expansion board hardware
        SystemInfo = new SystemInfo(new List<byte>(message.MessageData).ToArray());
        Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoard info: serial number: " + SystemInfo.SerialNumber);
        Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoard info: is stub      : " + SystemInfo.IsStub);
        Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoard info: is bootloader: " + SystemInfo.IsBootLoader);
        Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoard info: fw version   : " + SystemInfo.FirmwareVersion);
        Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoard info: fw-if number : " + SystemInfo.InterfaceVersion);
        Logger.Info(CultureInfo.InvariantCulture, @"ExpansionBoard info: ref number   : " + SystemInfo.ReferenceNumber);
    }

    private void HandleStartStopRequest(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error($"ExpansionBoardDriver.HandleStartStopRequest: message.MessageData was null");
            return;
        }

        if (message.MessageData.Count > 0)
        {
            switch (message.MessageData[0])
            {
                case 0: // accept start
                case 1: // request start
                case 2: // request stop
                    break;
                case 3:
                    ShutdownRequest = true;
                    break;
                case (byte)EStartStopRequest.PowerDown:
                    powerDownAck = true;
                    break;
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, $"ExpansionBoardDriver: missing the message data in the start stop request message!");
        }
    }

    private void SyncNewRelativeTime(Message message)
    {
        if (message.MessageData == null)
        {
            Logger.Error($"ExpansionBoardDriver.SyncNewRelativeTime: message.MessageData was null");
            return;
        }

        int time;

        // Portapres Nano supports ReceiveRelativeTime in 4 bytes: [LSB][0][MSB][LSB]
        // But keep in mind that in legacy messages, the hardware does not support ReceiveRelativeTime out. 
        if (IsPortapresNano)
        {
            byte[] timeNano = new byte[] { message.MessageData[message.MessageData.Count-1], message.MessageData[0], message.MessageData[1], message.MessageData[2] };
            time = (timeNano[0] << 24) + (timeNano[1] << 16) + (timeNano[2] << 8) + timeNano[3];
        }
        // The Nova and Portapres 2.9 ReceiveRelativeTime sends 3 bytes [MSB][LSB][LSB]
        else
        {
            byte[] timeNova = new byte[] { message.MessageData[0], message.MessageData[1], message.MessageData[2] };
            time = (timeNova[0] << 16) + (timeNova[1] << 8) + timeNova[2];
        }

        if (HwTimeConverter is not Hardware.HwTimeConverter)
        {
            Logger.Error($"ExpansionBoardDriver.SyncNewRelativeTime: HwTimeConverter was not HwTimeConverter");
        }

        // update the new time to the PC from the PCB 
        (HwTimeConverter as HwTimeConverter)?.SetPcbOffset(time, DeviceType);
    }
}
