using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.ArmCuff;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Hardware.ExpansionBoardUpdater;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.Hardware
{
    /// <summary>
    /// Communication state machine.
    /// </summary>
    internal class CommunicationStateMachine : IDisposable
    {
        #region Private Members

        /// <summary>
        /// The maximum number of expansion board startup retries.
        /// </summary>
        private const int MaxStartupRetries = 6;

        /// <summary>
        /// The number of cycles between device status requests.
        /// </summary>
        private const int StatusRequestDecimation = 4;

        /// <summary>
        /// The NIBPM init timeout in seconds.
        /// </summary>
        private const int NibpmChangeTimeoutSec = 5;

        /// <summary>
        /// The device communicator.
        /// </summary>
        private readonly ICommunicator communicator;

        /// <summary>
        /// Devices used
        /// </summary>
        private readonly Collection<IHwDeviceFunctionality> deviceFunctionalities;

        /// <summary>
        /// Devices used
        /// </summary>
        private readonly Collection<IHwDevice> devices;

        /// <summary>
        /// The expansion board driver.
        /// </summary>
        private readonly ExpansionBoardDriver expansionBoard;

        /// <summary>
        /// General system settings.
        /// </summary>
        private readonly GeneralSystemSettings generalSystemSettings;

        /// <summary>
        /// Time conversion object.
        /// </summary>
        private readonly HwTimeConverter hwTimeConverter;

        /// <summary>
        /// Instrument object.
        /// </summary>
        private readonly Instrument instrument;

        /// <summary>
        /// A reference to the arm cuff.
        /// </summary>
        private readonly ArmCuffStateMachine armCuff;

        /// <summary>
        /// Used to detect if all devices are running
        /// </summary>
        private bool allDevicesRunning;

        /// <summary>
        /// The communicate state previous. This reflects the previous state of the machine.
        /// </summary>
        private ECommunicateState communicateStatePrev;

        /// <summary>
        /// The connect request. This is used to enable connect.
        /// </summary>
        private volatile bool connectRequest;

        /// <summary>
        /// Flag to depict if this object is a disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The do powe down.
        /// </summary>
        private volatile bool doPowerDown;

        /// <summary>
        /// This is set by StateDoPowerDown once the board confirms power down, and it ends the wait
        /// in DoPowerDown.
        /// </summary>
        private volatile bool doPowerDownReady;

        /// <summary>
        /// The is running. This is used to enable disconnect.
        /// </summary>
        private volatile bool isRunning;

        /// <summary>
        /// The last received communication time stamp.
        /// We use this the detect if we have stopped receiving data.
        /// </summary>
        private DateTime lastReceivedCommunicationTimestamp;

        /// <summary>
        /// Used for init timeout
        /// </summary>
        private DateTime nibpmInitTimeout;

        /// <summary>
        /// The shutting down ready.
        /// </summary>
        private volatile bool shuttingDownReady;

        /// <summary>
        /// The startup ready. This is used to signal when the start up machine is done.
        /// </summary>
        private volatile bool startupReady;

        /// <summary>
        /// The startup retry count.
        /// </summary>
        private int startupRetryCount;

        /// <summary>
        /// Count down for status requests
        /// </summary>
        private int statusRequestCountDown;

        /// <summary>
        /// The sub-states for the communication state machine
        /// </summary>
        private ESubState subState;

        /// <summary>
        /// The communication thread.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// The timeout count.
        /// </summary>
        private int timeoutCount;

        /// <summary>
        /// The update required. 
        /// Preset to true if we have received a status code NoSw.
        /// </summary>
        private bool updateRequired;

        /// <summary>
        /// The updater thread.
        /// </summary>
        private UpdaterThread updaterThread;

        /// <summary>
        /// The update state.
        /// </summary>
        private EUpdateState updateState;

        /// <summary>
        /// The wait cnt.
        /// </summary>
        private int waitCnt;

        /// <summary>
        /// Device identifiers already logged as having no driver, so each is logged only once.
        /// </summary>
        private readonly Collection<ESignalSourceIdentifier> driverNotPresentLogged =
            new Collection<ESignalSourceIdentifier>();

        /// <summary>
        /// Device identifiers already logged as sending a status while not expected, so each is
        /// logged only once.
        /// </summary>
        private readonly Collection<ESignalSourceIdentifier> unexpectedHwCommunicationStatusLogged =
            new Collection<ESignalSourceIdentifier>();

        #endregion // Private Members

        #region Construction and Destruction
        /// <summary>
        /// Initializes a new instance of the CommunicationStateMachine class.
        /// Constructor.
        /// </summary>
        /// <param name="config">
        /// Contains serial/socket connection settings.
        /// </param>
        /// <param name ="devices">
        /// A collection of <see cref="IHwDevice"/>s.
        /// </param>
        /// <param name ="armCuffStateMachine">
        /// A reference to the <see cref="armCuff"/> object.
        /// </param>
        /// <param name="instrument">
        /// Instrument object.
        /// </param>
		public CommunicationStateMachine(PortConfig config, Collection<IHwDevice> devices, 
            ArmCuffStateMachine armCuffStateMachine, Instrument instrument)
        {
            this.generalSystemSettings =
                SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
            this.instrument = instrument;
            this.updateState = EUpdateState.NotStarted;
            this.CommunicateState = ECommunicateState.NotStarted;
            // The converter's flag is true when the port is disabled, which is the case that uses
            // CommunicatorStub.
            this.hwTimeConverter = new HwTimeConverter(!config.IsEnabled);
            this.armCuff = armCuffStateMachine;
            this.devices = devices;

            this.deviceFunctionalities = new Collection<IHwDeviceFunctionality>();

            foreach (IHwDevice device in this.devices)
            {
                IHwDeviceFunctionality deviceFunctionality = device.IDeviceFunctionality;

                // Add a reference to time converter to every IHwDeviceFunctionality. They will need it to convert different data
                device.IDeviceFunctionality.HwTimeConverter = this.hwTimeConverter;

                // Do not add arm cuff to the device(s) list, since the arm cuff is a HwDevice but not a HwDeviceFunctionality
                if (deviceFunctionality.DeviceType != ESignalSourceIdentifier.ArmCuff)
                {
                    this.deviceFunctionalities.Add(device.IDeviceFunctionality);

                    // Get a hold of the Expansion board driver
                    if (deviceFunctionality.DeviceType == ESignalSourceIdentifier.ExpansionBoard)
                    {
                        this.expansionBoard = device.IDeviceFunctionality as ExpansionBoardDriver;
                    }
                }
            }

            if (config.IsEnabled)
            {
                PortConfig expansionBoardPortConfig = new PortConfig(
                    config.PortName,
                    config.BaudRate,
                    config.DeviceType,
                    config.IpAddress);

                Logger.Info(
                    CultureInfo.InvariantCulture,
				    "CSM: Expansion board port in config is: " + config.PortName);

                if(ApplicationType.TypeOfApplication == EApplicationType.Calibration)
                {
                    communicator = new SocketCommunicator(
                        expansionBoardPortConfig,
                        true);
                }
                else
                {
                    communicator = new ExpansionBoard.SerialCommunicator(
                    expansionBoardPortConfig);
                }
			}
			else
			{
                // Returning early leaves communicator null, and every method that uses it then
                // logs and returns.
                if (this.expansionBoard == null)
                {
                    Logger.Error("CommunicationStateMachine.ctor: expansionBoard was null");
                    return;
                }

                if (this.expansionBoard.SystemInfo == null)
                {
                    Logger.Error("CommunicationStateMachine.ctor: expansionBoard.SystemInfo was null");
                    return;
                }

                communicator = new CommunicatorStub(this.expansionBoard.SystemInfo);
            }
        }
        #endregion // Construction and Destruction
		/// <summary>
		/// Gets the  communication status.
		/// </summary>
		public ECommunicateState CommunicateState { get; private set; }

		#region Public Properties

		/// <summary>
        /// Gets the devices.
        /// </summary>
        public ReadOnlyCollection<IHwDevice> Devices
        {
            get 
            {
                return new ReadOnlyCollection<IHwDevice>(this.devices);
            }
        }

        /// <summary>
        /// Gets/sets the update required.
        /// </summary>
        private bool UpdateRequired
        {
            get
            {
                return this.updateRequired;
            }

            // The value is forced to false on a PC and whenever UpdateEmbeddedSw is off, so
            // setting true does not guarantee the getter returns true. The callers rely on this to
            // stop update loops.
            set
            {
                if (SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult").IsRunningOnPc)
                {
                    // running on a pc
                    this.updateRequired = false;
                }
                else
                {
                    this.updateRequired = this.generalSystemSettings.UpdateEmbeddedSw && value;
                }
            }
        }

        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// Interface method to dispose this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Connect to the serial port.
        /// </summary>
        public void Connect()
        {
            // The thread starts before the request is set, and it then sits in Disconnected until
            // the next cycle sees connectRequest. StartThread does nothing while the thread is
            // running.
            this.StartThread();
            this.connectRequest = true;
            this.armCuff.Connect();
        }

        /// <summary>
        /// Disconnect the serial port.
        /// </summary>
        public void Disconnect()
        {
			this.armCuff.Disconnect();

			this.connectRequest = false;

            Stopwatch disconnectTimer = Stopwatch.StartNew();

            // This waits for the thread to reach Disconnected and clear isRunning. It gives up
            // after 2000ms with the thread still running.
            while (this.isRunning)
            {
                Thread.Sleep(50);

                if (disconnectTimer.ElapsedMilliseconds > 2000)
                {
                    // Giving up!

                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "CSM: Disconnect() timed out after 2000ms, giving up!");

                    return;
                }

            }

            Logger.Info(
                CultureInfo.InvariantCulture,
                "CSM: Disconnecting done, took {0}ms", disconnectTimer.ElapsedMilliseconds);
        }

        /// <inheritdoc/>
        public void InitializeAllDevices()
        {
            foreach (var deviceFunctionality in this.deviceFunctionalities)
            {
                // Initialize device
                deviceFunctionality.InitializeDevice();
            }
        }

        /// <inheritdoc/>
        public void StartAllDevices()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StartAllDevices: expansionBoard was null");
                return;
            }

            // Start devices
            foreach (var deviceFunctionality in this.deviceFunctionalities)
            {
                deviceFunctionality.StartDevice();
            }

            this.hwTimeConverter.ResetPcbOffset();

            // Request relative time right away
            this.expansionBoard.RequestRelativeTime();

        }

        /// <inheritdoc/>
        public void StopAllDevices()
        {
            this.armCuff.StopDevice();

            // Stop devices
            foreach (var deviceFunctionality in this.deviceFunctionalities)
            {
                Logger.Info("NanoCoreDriver: StopAllDevices {0}",deviceFunctionality.ToString() ?? string.Empty);
                deviceFunctionality.StopDevice();
            }
        }

        /// <summary>
        /// Stop the state machine thread
        /// </summary>
        public void Stop()
        {
            this.isRunning = false;
        }

        /// <summary>
        /// Do power down
        /// </summary>
        public void DoPowerDown()
        {
            // doPowerDownReady is cleared before doPowerDown is set, so a ready flag left over
            // from an earlier power down cannot end the wait at once.
            this.doPowerDownReady = false;
            this.doPowerDown = true;

            Stopwatch shutdownTimer = Stopwatch.StartNew();

            // The loop waits up to 5000ms for the board to confirm power down. If the thread has
            // already stopped, this caller drives the state machine itself on each wait.
            while (!this.doPowerDownReady)
            {
                Thread.Sleep(this.generalSystemSettings.HwCommunicationMsec);

                if (!this.isRunning)
                {
                    // Thread has been stopped --> just call DoStateMachine() directly
                    this.DoStateMachine();
                }

                if (shutdownTimer.ElapsedMilliseconds > 5000)
                {
                    // Giving up!

                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "CSM: DoPowerDown() timed out after 5000ms, giving up!");

                    break;
                }
            }
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        private void Dispose(bool disposing)
        {
            Logger.Info(CultureInfo.InvariantCulture, "CSM: Disposing(" + disposing + ")");

            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources

                    this.armCuff.Dispose();

                    this.isRunning = false;
                    this.connectRequest = false;
                    this.CommunicateState = ECommunicateState.Disconnected;

                    // The join waits at most 250ms. The communicator is then disposed even if the
                    // thread is still inside a cycle.
                    this.thread?.Join(250);

                    // Dispose communicator
                    if (this.communicator is IDisposable)
                    {
                        ((IDisposable)this.communicator).Dispose();
                    }
                }

                // Dispose unmanaged resources
                this.disposed = true;
            }
        }

        /// <summary>
        /// Flush all NovaScope logs
        /// </summary>
        private static void FlushLogs()
        {
            try
            {
                Logger.Flush();
                DriveHelper.Sync(FactorySettings.Instance.LogDrive);
            }
            catch (Exception)
            {
                // Ignore all problems by design
            }
        }

        /// <summary>
        /// Start the active thread
        /// </summary>
        private void StartThread()
        {
            if (this.thread == null || !this.isRunning)
            {
                // A thread that has left Disconnecting ends after its current cycle; it is awaited
                // so that two threads never run the state machine at once.
                this.thread?.Join();
                this.isRunning = true;
                this.thread = new Thread(this.DoStateMachineThread) { IsBackground = false, Name = "CommunicationThread" };
                this.thread.Start();
            }
        }

        /// <summary>
        /// Periodically request device status
        /// </summary>
        private void RequestDeviceStatus()
        {
            // The status request fires when the countdown drops below zero and then resets to
            // StatusRequestDecimation 4. That means every fifth call, after the first call which
            // fires at once.
            if (--this.statusRequestCountDown < 0)
            {
                // Request status only from device types that need it
                var devicesThatNeedsStatusUpdate = this.deviceFunctionalities.OfType<HwDeviceFunctionality>().Where(x =>
                    x.DeviceType == ESignalSourceIdentifier.NIBPM);

                foreach (var deviceFunctionality in devicesThatNeedsStatusUpdate)
                {
                    this.RequestDeviceStatus(deviceFunctionality);
                }

                this.statusRequestCountDown = CommunicationStateMachine.StatusRequestDecimation;
            }
        }

        /// <summary>
        /// Request the status of a device.
        /// </summary>
        /// <param name="deviceFunctionality">The device to get the status from</param>
        private void RequestDeviceStatus(HwDeviceFunctionality deviceFunctionality)
        {
            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.RequestDeviceStatus: communicator was null");
                return;
            }

            if (deviceFunctionality.IsAvailable)
            {
                this.communicator.BufferMessage(new Message(
                    deviceFunctionality.DeviceType,
                    (byte)ESystemCommand.SendStatusRequest));
            }
        }

        /// <summary>
        /// Determine if we have a connection error.
        /// </summary>
        /// <returns>
        /// True if there is a connection error.
        /// </returns>
        private bool ConnectionError()
        {
            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.ConnectionError: communicator was null");
                return true;
            }

            if (this.communicator.InError)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "CSM: connection in error!");
                // The first communicator fault, before any update has begun, is not reported as an
                // error. It sets UpdateRequired so the Connecting and Activating states can route
                // through Disconnecting into Updating. Once an update has started, the same fault
                // counts as an error.
                if (this.updateState == EUpdateState.NotStarted)
                {
                    this.UpdateRequired = true;
                    return false;
                }

                return true;
            }
            
            // This only becomes true after StartingUpDevices has exceeded MaxStartupRetries and
            // the UpdateRequired setter refused the update, because updating is disabled in
            // settings or the code is running on a PC.
            if (this.startupRetryCount > CommunicationStateMachine.MaxStartupRetries
                && !this.UpdateRequired)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "CSM: all retries failed, but not allowed to update firmware!");
                return true;
            }

            if (this.lastReceivedCommunicationTimestamp
                < SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").
                    CurrentTimeZoneNow.AddSeconds(-0.5))
            {
                // The post-decrement logs the first timeout right away and then only on about
                // every sixth 500ms gap. For example, timeoutCount 0 logs and resets to 5, and the
                // next five gaps bring it back to 0 without logging.
                if (this.timeoutCount-- <= 0)
                {
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "CSM: timeout, no data received during the last 500ms!");
                    this.timeoutCount = 5;

                    // Flushing runs on a separate long-running task so that disk syncing does not
                    // hold up the communication cycle.
                    Task.Factory.StartNew(FlushLogs, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                }

                // The timestamp is pushed to now, so a timeout is only a log line and never an
                // error return. This method reports true only for a communicator fault or for
                // exhausted retries without an update.
                this.lastReceivedCommunicationTimestamp =
                    SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").
                        CurrentTimeZoneNow;
            }

            return false;
        }

        /// <summary>
        /// Handle updater thread event.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The event args.
        /// </param>
        private void HandleUpdateFinished(object sender, UpdateStateEventArgs args)
        {
            this.updateState = args.State;
            switch (this.updateState)
            {
                
                case EUpdateState.Successful:
                case EUpdateState.Failed:
                    // This unsubscribes and drops the reference. The updater thread itself is not
                    // joined here.
                    this.DeleteUpdateThread();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Delete the updater thread.
        /// </summary>
        private void DeleteUpdateThread()
        {
            if (this.updaterThread != null)
            {
                this.updaterThread.UpdateStateChanged -= this.HandleUpdateFinished;
                this.updaterThread = null;
            }
        }

        /// <summary>
        /// The update device list.
        /// </summary>
        private void UpdateDeviceList()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.UpdateDeviceList: expansionBoard was null");
                return;
            }

            if (this.expansionBoard.SystemInfo == null)
            {
                Logger.Error("CommunicationStateMachine.UpdateDeviceList: expansionBoard.SystemInfo was null");
                return;
            }

            foreach (IHwDevice device in this.devices)
            {
                IHwDeviceFunctionality deviceFunctionality = device.IDeviceFunctionality;
                if (deviceFunctionality.IsAvailable)
                {
				    Logger.Info(
                        CultureInfo.InvariantCulture,
                        "CSM:   - {0} := {1} ",
                        device.Name,
                        deviceFunctionality.CommunicationStatus);
			    }
                else
                {
				    Logger.Info(
					    CultureInfo.InvariantCulture,
					    "CSM:   - {0} := not available in NOVA model '{1}'",
					    device.Name,
					    this.expansionBoard.SystemInfo.ReferenceNumber);

                    // This device is not available, set status to Disconnected
                    HwDeviceFunctionality deviceFunctionalityObject = deviceFunctionality as HwDeviceFunctionality;
                    if (deviceFunctionalityObject != null)
                        deviceFunctionalityObject.CommunicationStatus = EHwCommunicationStatus.Disconnected;

                    // Remove non-available device functionalities from communication list 
                    this.deviceFunctionalities.Remove(deviceFunctionality);
                }
            }
        }

        /// <summary>
        /// Do the state machine logic in a background thread.
        /// </summary>
        private void DoStateMachineThread()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.DoStateMachineThread: expansionBoard was null");
                return;
            }
            
            if (this.expansionBoard.HwTimeConverter == null)
            {
                Logger.Error("CommunicationStateMachine.DoStateMachineThread: expansionBoard.HwTimeConverter was null");
                return;
            }

            Stopwatch loopTimer = new Stopwatch();

            while (this.isRunning)
            {
                loopTimer.Restart();
                int nPercent = 0;

                try
                {
                    this.DoStateMachine();

                    if (this.armCuff.IsAvailable)
                    {
                        this.armCuff.DoStateMachine();
                    }

                    nPercent = this.instrument.Nibpm.FirmwareUpdateProgress;
                }
                catch (Exception ex)
                {
                	Logger.Error(
                	    CultureInfo.InvariantCulture,
                	    "DoStateMachineThread: " + ex.Message);
                }

                // Calculate a suitable sleep
                int timeToWork = (int)loopTimer.ElapsedMilliseconds;
                // The sleep fills the rest of the HwCommunicationMsec period. For example, a 50ms
                // period with 12ms of work gives a 38ms sleep. An overrun gives a negative value,
                // which is clamped to a 1ms sleep.
                int timeToSleep = this.generalSystemSettings.HwCommunicationMsec - timeToWork;

                if (timeToSleep < 5)
                {
                    // An overrun is logged only when the work took more than five periods. For
                    // example, with a 50ms period that is more than 250ms.
                    if (timeToWork > 5 * this.generalSystemSettings.HwCommunicationMsec)
                    {
                        Logger.Info(
                            CultureInfo.InvariantCulture,
                            "CSM: communication loop took longer than expected! interval: {0}ms, loop took: {1}ms",
                            this.generalSystemSettings.HwCommunicationMsec, 
                            timeToWork);
                    }

                    // We need a hardware watchdog we must come around in time or there is an issue and there is a need to reboot.
                    // The reboot should be done after a few cycles.
                    if (this.expansionBoard.IsWatchdogEnabled && timeToWork >= this.generalSystemSettings.WatchdogMsec)
                    {
                        // The status bytes carry no flags; the error goes in as the status's error id.
                        Collection<byte> statusData = new Collection<byte>()
                            {
                                0x00, 0x00, 0x00, 0x00, 0x00
                            };

                        ExpansionBoardStatus s = new ExpansionBoardStatus(this.expansionBoard, this.expansionBoard.HwTimeConverter.CurrentAbsoluteTime(),
                            EHwCommunicationStatus.ShuttingDown, statusData)
                            {
                                LastErrorId = (int)EExpansionBoardError.SoftwareChecksum
                            };
                        this.expansionBoard.StatusList.PushStatusData(s);

                        Logger.Error(
                            CultureInfo.InvariantCulture,
                                        "DoStateMachineThread: the hardware watchdog is almost triggered do flush recording and reboot");
                        Logger.Error(
                            CultureInfo.InvariantCulture,
                                        "DoStateMachineThread: System reboot due to unforeseen error");
                        Logger.Flush();
                        Logger.IsEnabled = false; // Stop recording into the logger

                        DriveHelper.Sync(FactorySettings.Instance.LogDrive, FactorySettings.Instance.DataDrive);

                        // Leaving the thread ends the heartbeat, so the hardware watchdog reboots the
                        // system, without ending the rest of the NovaScope software.
                        return;
                    }

                }

                // While the NIBPM firmware update is between 50% and 99%, the loop sleeps only
                // 1ms, so the cycle runs as fast as the work allows.
                bool updateFirmware = nPercent >= 50 && nPercent < 100;

                // do more frequent sleep loops when doing NIBPM fw update
                Thread.Sleep(updateFirmware ? 1 : Math.Max(1, timeToSleep));
            }

            // Always check connection status when exiting
            if (this.ConnectionError())
            {
                Logger.Error(
				    CultureInfo.InvariantCulture, 
                    "CSM: connection error(s); nothing more we can do; state machine exiting!!");

                this.CommunicateState = ECommunicateState.Error;
            }
        }

        /// <summary>
        /// The do state machine.
        /// </summary>
        private void DoStateMachine()
        {
            // Initialize label
            if (this.subState == ESubState.StateMachineStart)
            {
                // Only the first call arrives in StateMachineStart. It runs Entry of the current state
                // once and then switches to During, so the first state's entry code runs before
                // its body.
                this.subState = ESubState.Entry;
                this.DoStateMachine();
                this.subState = ESubState.During;

                return;
            }

            // Start the communication state machine from any state when a power down (is initiated and) is requested 
            if (this.doPowerDown && (this.CommunicateState != ECommunicateState.DoPowerDown))
            {
                this.CommunicateState = ECommunicateState.DoPowerDown;
            }

            // State transition
            if ((this.CommunicateState != this.communicateStatePrev) && (this.subState == ESubState.During))
            {
                // Temporary exchange current state
                ECommunicateState stateNow = this.CommunicateState;
                this.CommunicateState = this.communicateStatePrev;
                this.communicateStatePrev = this.CommunicateState;

                // Exit old state
                this.subState = ESubState.Exit;
                this.DoStateMachine();

                // Restore state
                this.CommunicateState = stateNow;
                this.communicateStatePrev = this.CommunicateState;

                // Enter new state
                this.subState = ESubState.Entry;
                this.DoStateMachine();

                // Restore state
                this.CommunicateState = stateNow;
                this.communicateStatePrev = this.CommunicateState;

                // Continue with current state
                this.subState = ESubState.During;

                Logger.Info(CultureInfo.InvariantCulture, "CSM: new CommunicationStateMachine.State = {0}", this.CommunicateState);

                // Returning here means the new state's During logic first runs on the next cycle,
                // one HwCommunicationMsec later.
                return;
            }

            // Execute logic
            switch (this.CommunicateState)
            {
                case ECommunicateState.NotStarted:
                case ECommunicateState.Disconnected:
                    this.StateDisconnected();
                    break;

                case ECommunicateState.Connecting:
                    this.StateConnecting();
                    break;

                case ECommunicateState.Activating:
                    this.StateActivating();
                    break;

                case ECommunicateState.Activated:
                    this.StateActivated();
                    break;

                case ECommunicateState.Deactivating:
                    this.StateDeactivating();
                    break;

                case ECommunicateState.Disconnecting:
                    this.StateDisconnecting();
                    break;

                case ECommunicateState.Updating:
                    this.StateUpdating();
                    break;

                case ECommunicateState.DoPowerDown:
                    this.StateDoPowerDown();
                    break;

                default:
                    this.StateError();
                    break;
            }
        }

        /// <summary>
        /// Change state if the condition is true.
        /// </summary>
        /// <param name="condition">
        /// The condition to check.
        /// </param>
        /// <param name="newState">
        /// The new state.
        /// </param>
        private void ChangeStateConditionally(bool condition, ECommunicateState newState)
        {
            // Change state if the condition is true
            if (condition)
            {
                this.CommunicateState = newState;
            }
        }

        /// <summary>
        /// The state disconnected.
        /// </summary>
        private void StateDisconnected()
        {
            if (this.subState == ESubState.Entry)
            {
                this.startupReady = false;
                this.shuttingDownReady = false;
                // The first entry requests an update check. After any update has been attempted,
                // reconnecting does not request another one through this path.
                this.UpdateRequired = this.updateState == EUpdateState.NotStarted;
                this.startupRetryCount = 0;
                this.timeoutCount = 0;
            }

            // Connecting starts only while connectRequest is set. Clearing it does not leave
            // Disconnected, since that is already the resting state.
            this.ChangeStateConditionally(this.connectRequest, ECommunicateState.Connecting);
        }

        /// <summary>
        /// The state connecting.
        /// </summary>
        private void StateConnecting()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StateConnecting: expansionBoard was null");
                return;
            }

            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.StateConnecting: communicator was null");
                return;
            }

            if (this.subState == ESubState.Entry)
            {
                // Init and InitConnectStateMachine run again on every entry, including retries
                // after Error, so each attempt begins from a fresh connect sequence.
                this.expansionBoard.Init();
                this.communicator.InitConnectStateMachine(this.generalSystemSettings.HwCommunicationMsec);
            }

            this.communicator.DoConnectStateMachine();

            this.ChangeStateConditionally(this.communicator.IsConnected, ECommunicateState.Activating);

            if (this.communicator.InError)
            {
                // UpdateRequired only reaches here when ConnectionError saw the fault before an
                // update began. That branch runs only after this state, so here this mostly means
                // a fault after an update leads to Error.
                if (this.UpdateRequired && (this.updateState != EUpdateState.NotStarted))
                {
				
                    this.CommunicateState = ECommunicateState.Disconnecting;
                }
				else
				{
					this.CommunicateState = ECommunicateState.Error;
				}
            }
        }

        /// <summary>
        /// The state Activating.
        /// </summary>
        private void StateActivating()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StateActivating: expansionBoard was null");
                return;
            }

            if (this.subState == ESubState.Entry)
            {
                this.lastReceivedCommunicationTimestamp =
                    SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").
                        CurrentTimeZoneNow;
                // Activating gets a one-second grace period, so a board that has not answered yet
                // is not reported as silent in the first half second.
                this.lastReceivedCommunicationTimestamp = this.lastReceivedCommunicationTimestamp.AddSeconds(1);
                this.nibpmInitTimeout =
                    SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").
                        CurrentTimeZoneNow;
                // nibpmInitTimeout is set here to NibpmChangeTimeoutSec ahead, but it is not read
                // anywhere in this class.
                this.nibpmInitTimeout = this.nibpmInitTimeout.AddSeconds(CommunicationStateMachine.NibpmChangeTimeoutSec);

                // This clears any update request carried over from Connecting. Inside this state,
                // only StartingUpDevices can set it again, after exhausted retries.
                this.UpdateRequired = false;
                this.waitCnt = 0;

                this.expansionBoard.StartingUp();
            }

            // Do receive and send messages to get a contact with the expansion board
            this.DoReceiveMessages();
            this.StartingUpDevices();
            this.DoSendMessages();

            this.ChangeStateConditionally(this.startupReady, ECommunicateState.Activated);

            if (this.UpdateRequired)
            {
                // A fresh update request leads to Deactivating, then Disconnecting, then Updating.
                // If an update has already run and startup still fails, the state goes to Error
                // instead of retrying the update endlessly.
                this.CommunicateState = (this.updateState == EUpdateState.NotStarted) ? ECommunicateState.Deactivating : ECommunicateState.Error;
            }

            // Later calls win because each one overwrites CommunicateState. ConnectionError,
            // checked last, has priority over a disconnect request, and a disconnect request has
            // priority over reaching Activated.
            this.ChangeStateConditionally(!this.connectRequest, ECommunicateState.Deactivating);
            this.ChangeStateConditionally(this.ConnectionError(), ECommunicateState.Error);
        }

        /// <summary>
        /// The state Activated.
        /// </summary>
        private void StateActivated()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StateActivated: expansionBoard was null");
                return;
            }

            if (this.subState == ESubState.Entry)
            {
                // As late as possible, start the hardware watchdog timer
                this.expansionBoard.IsWatchdogEnabled = true;

                // Present device response topology for logging purpose
                this.UpdateDeviceList();
            }

            this.DoUpdateDevicesSettings();
			this.DoReceiveMessages();
            this.RunDevices();
			this.DoSendMessages();

            // If any device's Run returns false, the machine shuts down through Deactivating.
            this.ChangeStateConditionally(!this.allDevicesRunning, ECommunicateState.Deactivating);
            this.ChangeStateConditionally(!this.connectRequest, ECommunicateState.Deactivating);
            this.ChangeStateConditionally(this.ConnectionError(), ECommunicateState.Error);
        }

        /// <summary>
        /// The state Deactivating.
        /// </summary>
        private void StateDeactivating()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StateDeactivating: expansionBoard was null");
                return;
            }

            if (this.subState == ESubState.Entry)
            {
                this.expansionBoard.IsWatchdogEnabled = false;
            }

            this.DoReceiveMessages();
            this.ShuttingDownDevices();
            this.DoSendMessages();

            // UpdateRequired skips waiting for the devices to finish shutting down, so an update
            // can go ahead even when the devices do not respond.
            this.ChangeStateConditionally(this.shuttingDownReady || this.UpdateRequired, ECommunicateState.Disconnecting);
            this.ChangeStateConditionally(this.ConnectionError(), ECommunicateState.Error);
        }

        /// <summary>
        /// The state Disconnecting.
        /// </summary>
        private void StateDisconnecting()
        {
            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.StateDisconnecting: communicator was null");
                return;
            }

            if (this.subState == ESubState.Entry)
            {
                // Close serial port
                this.communicator.Disconnect();
            }

            // Disconnecting is the only state that enters Updating, and it does so only when no
            // update has yet been attempted. Every other path ends in Disconnected and stops the
            // thread loop.
            if (this.UpdateRequired && (this.updateState == EUpdateState.NotStarted))
            {
                this.CommunicateState = ECommunicateState.Updating;
            }
            else
            {
                this.CommunicateState = ECommunicateState.Disconnected;
                // Clearing isRunning ends DoStateMachineThread after this cycle and releases the
                // wait in Disconnect. A later Connect starts a new thread.
                this.isRunning = false;
            }
        }

        /// <summary>
        /// The state Updating.
        /// </summary>
        private void StateUpdating()
        {
            // When updating is disabled, the update is recorded as Successful without running the
            // updater, so StateDisconnected will not request it again.
            if (this.subState == ESubState.Entry)
            {
                if (this.generalSystemSettings.UpdateEmbeddedSw)
                {
                    this.UpdateRequired = false;
                    this.updaterThread = new UpdaterThread();
                    this.updaterThread.UpdateStateChanged += this.HandleUpdateFinished;
                    this.updateState = EUpdateState.Started;
                    this.updaterThread.Start();
                }
                else
                {
                    // NOTE: We reach here if config file has UpdateEmbeddedSw := false, i.e. its not allowed to update
                    this.updateState = EUpdateState.Successful;
                    this.UpdateRequired = false;
                    this.CommunicateState = ECommunicateState.Disconnected;
                }
            }
			
		    // When configured, the power of the expansion board is turned off after a successful or failed update
		    if (this.generalSystemSettings.ShutdownDeviceOnClose
                && (this.updateState == EUpdateState.Successful || this.updateState == EUpdateState.Failed))
		    {
                Logger.Info(
                    CultureInfo.InvariantCulture,
                    "CSM: Reboot in progress"
                    );

                Logger.Info(CultureInfo.InvariantCulture, ">>>>>>>>>> Flushing and restarting now <<<<<<<<<<");
                Logger.IsEnabled = false; // Stop recording into the logger
                Logger.Flush();

                if (FactorySettings.Instance.IsNovaScopeApplication)
                {
                    // File.Create returns open FileStreams that are not disposed here, so the
                    // handles stay open until the process exits.
                    File.Create("D:\\DiskOk.txt");
                    File.Create("E:\\DiskOk.txt");

                    DriveHelper.Sync(FactorySettings.Instance.LogDrive, FactorySettings.Instance.DataDrive);
                }

                ProcessManager.ExecuteProcess("cmd", @"/c shutdown -r -f -t 0");
            }

            // Failed goes to Error, which passes through Disconnecting to Disconnected. Successful
            // goes straight to Disconnected, where the update state keeps UpdateRequired false.
            this.ChangeStateConditionally(this.updateState == EUpdateState.Failed, ECommunicateState.Error);
            this.ChangeStateConditionally(this.updateState == EUpdateState.Successful, ECommunicateState.Disconnected);
        }

        /// <summary>
        /// The state do power down.
        /// </summary>
        private void StateDoPowerDown()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StateDoPowerDown: expansionBoard was null");
                return;
            }

            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.StateDoPowerDown: communicator was null");
                return;
            }

            if (this.subState == ESubState.Entry)
            {
                this.expansionBoard.Init();
                this.communicator.InitConnectStateMachine(this.generalSystemSettings.HwCommunicationMsec);
            }
            
            // After Init, the connect state machine runs again until it is connected. Only then is
            // the board asked to power down, once per cycle, until it reports ready.
            if (!this.communicator.IsConnected)
            {
                this.communicator.DoConnectStateMachine();
            }
            else
            {
                this.DoReceiveMessages();
                // This flag ends the polling loop in the public DoPowerDown method.
                this.doPowerDownReady = this.expansionBoard.DoPowerDown();
                this.DoSendMessages();
            }
        }

        /// <summary>
        /// The state error.
        /// </summary>
        private void StateError()
        {
            // Get all devices into status not available
            foreach (var deviceFunctionality in this.deviceFunctionalities)
            {
                HwDeviceFunctionality deviceFunctionalityObject = deviceFunctionality as HwDeviceFunctionality;
                if (deviceFunctionalityObject != null)
                    deviceFunctionalityObject.CommunicationStatus = EHwCommunicationStatus.Unavailable;
            }

            // Error lasts one cycle. It marks every device Unavailable and then disconnects, so
            // recovery needs another connect path through Disconnected.
            this.CommunicateState = ECommunicateState.Disconnecting;
        }

        /// <summary>
        /// The run devices.
        /// </summary>
        private void RunDevices()
        {
            this.allDevicesRunning = true;

            foreach (var device in this.deviceFunctionalities)
            {
                // &= still calls Run on every device after one has failed, so each device gets its
                // cycle.
                this.allDevicesRunning &= device.Run();
            }
        }

        /// <summary>
        /// The starting up devices.
        /// </summary>
        private void StartingUpDevices()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.StateDoPowerDown: expansionBoard was null");
                return;
            }

            // The board is polled only every 300 / HwCommunicationMsec cycles. For example, with
            // 50ms that is every 6th cycle, which is about 300ms. A HwCommunicationMsec of 0 would
            // throw DivideByZeroException, and a value above 300 makes the quotient 0, so the
            // board is polled every cycle.
            if (++this.waitCnt < (300 / this.generalSystemSettings.HwCommunicationMsec))
            {
                // A little bit of initial delay before starting up the other devices.
                return;
            }

            this.waitCnt = 0;

            // First verify that the expansion board is ok
            bool expansionBoardStartup = this.expansionBoard.StartingUp();

            if (expansionBoardStartup)
            {
                // When the expansion board is ok, start up all the other devices
                foreach (var deviceFunctionality in this.deviceFunctionalities.Where(d => d.DeviceType != ESignalSourceIdentifier.ExpansionBoard
                    && d.IsAvailable))
                {
                    bool deviceStartup = deviceFunctionality.StartingUp();

                    // Devices that report Unavailable or Disconnected still get StartingUp called,
                    // but their result does not hold back startupReady.
                    if (deviceFunctionality.CommunicationStatus != EHwCommunicationStatus.Unavailable
                        && deviceFunctionality.CommunicationStatus != EHwCommunicationStatus.Disconnected)
                    {
                        // Only check communication status of device that are supposed to have communication
                        expansionBoardStartup &= deviceStartup;
                    }
                }
            }
            else
            {
                // For some reason the communication with the expansion board is not working, perhaps the software is corrumpt
                // Mechanism to avoid a mixed state where startup for EX is not working and IC, NIBPm arm cuff work
                this.startupRetryCount++;

                Logger.Info(CultureInfo.InvariantCulture, "CSM: ExpansionBoard startup failed {0} times", this.startupRetryCount);

				// In this case devices NIBPm, IC, armcuff etc are not updated
				// Trigger a new update of the fw
                if (this.startupRetryCount > CommunicationStateMachine.MaxStartupRetries)
                {
                    this.UpdateRequired = true;
                    Logger.Info(CultureInfo.InvariantCulture, "CSM: ExpansionBoard startup failed all retries, try an update");
                }
            }

            // This is overwritten on every poll, so a later failing poll clears a readiness
            // reached earlier.
            this.startupReady = expansionBoardStartup;
        }

        /// <summary>
        /// The Shutting Down Devices.
        /// </summary>
        private void ShuttingDownDevices()
        {
            // The aggregate uses non-short-circuit &, so ShuttingDown is called on every device on
            // every cycle.
            bool readyToShutDown = this.deviceFunctionalities.Aggregate(
                true,
                (current, device) => current & device.ShuttingDown());

            // We need to explicitly check for the CommunicatorStub mock because 
            // it will not behave well with the current implementation of ShuttingDownDevices().
            // The reason is that it will never return true because the devices are not runnig.
            this.shuttingDownReady = readyToShutDown || this.communicator is CommunicatorStub;
        }

        /// <summary>
        /// The do send messages.
        /// </summary>
        private void DoSendMessages()
        {
            if (this.expansionBoard == null)
            {
                Logger.Error("CommunicationStateMachine.DoSendMessages: expansionBoard was null");
                return;
            }

            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.DoSendMessages: communicator was null");
                return;
            }

            // Send message from device
            foreach (var device in this.deviceFunctionalities)
            {
                HwDeviceFunctionality deviceFunc = device as HwDeviceFunctionality;

                if (deviceFunc != null)
                {
                    foreach (var message in deviceFunc.GetMessagesToBeSentToDevice())
                    {
                        this.communicator.BufferMessage(message);
                    }
                }
            }

            this.RequestDeviceStatus();
            // Status requests are buffered before this write, so they go out together with the
            // system status request in the same cycle.
            this.communicator.WriteBuffer(this.expansionBoard.GetRequestSystemStatus());
        }

        /// <summary>
        /// The do receive messages.
        /// </summary>
        private void DoReceiveMessages()
        {
            if (this.communicator == null)
            {
                Logger.Error("CommunicationStateMachine.DoReceiveMessages: communicator was null");
                return;
            }

            var messages = this.communicator.ReceiveMessages();

            // Any received message counts as activity for the timeout check in ConnectionError.
            if (messages.Count > 0)
            {
                this.lastReceivedCommunicationTimestamp =
                    SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").
                        CurrentTimeZoneNow;
            }

            // Process device messages
            while (messages.Count > 0)
            {
                // Get message from the queue
                Message message = messages.Dequeue();

                // A null MessageData is only logged, and the message is still dispatched to its
                // device.
                if (message.MessageData == null)
                {
                    Logger.Error("CommunicationStateMachine.DoReceiveMessages: message.MessageData was null");
                }

                // Do exchange message data via ESignalSourceIdentifier
                HwDeviceFunctionality device = this.deviceFunctionalities.FirstOrDefault(
                    hwDevice => (hwDevice.DeviceType == message.Device)) as HwDeviceFunctionality;

                if ((device != null) && device.IsAvailable)
                {
                    // Old method; responses are processed by the device object
                    device.DispatchMessageFromDevice(message);
                }
                else
                {
                    // The device is unknown, missing or not available
                    // This could mean a hardware error or reconfiguration
                    //
                    // IMPORTANT: This error does NOT break the communication state machine !

                    if (message != null && message.SystemCommand == ESystemCommand.ReceiveStatus)
                    {
                        var messageData = message.MessageData;
                        if (messageData != null && messageData.Count > 0)
                        {
                            var status = (EHwCommunicationStatus) message.MessageData[0];

                            // Statuses from devices without a driver are logged once per device. A
                            // Disconnected status, or any repeat after the first, is silently skipped.
                            if (status != EHwCommunicationStatus.Disconnected &&
                                !this.unexpectedHwCommunicationStatusLogged.Contains(message.Device))
                            {
                                this.unexpectedHwCommunicationStatusLogged.Add(message.Device);

                                if (this.expansionBoard == null)
                                {
                                    Logger.Error("CommunicationStateMachine.DoReceiveMessages: expansionBoard was null");
                                }
                                else if (this.expansionBoard.SystemInfo == null)
                                {
                                    Logger.Error("CommunicationStateMachine.DoReceiveMessages: expansionBoard.SystemInfo was null");
                                }

                                Logger.Error(
                                    CultureInfo.InvariantCulture,
                                    "CSM: DoReceiveMessages() device {0} should not be present according to NOVA model '{1}', but we received status := '{2}' from the device! (will only be logged once)",
                                    message.Device,
                                    this.expansionBoard?.SystemInfo?.ReferenceNumber ?? default(Jalmetor.NovaScope.HardwareInterface.ExpansionBoard.ReferenceNumber),
                                    status);

                                continue;
                            }

                            continue;
                        }
                    }

                    // Each device identifier is logged at most once. A None identifier is recorded
                    // but not logged.
                    if (!this.driverNotPresentLogged.Contains(message.Device))
                    {
                        this.driverNotPresentLogged.Add(message.Device);
                        if (message.Device != ESignalSourceIdentifier.None)
                        {
                            // We have received a message addressed to a device, but no such device exists. Just drop the message.
                            Logger.Error(
                                CultureInfo.InvariantCulture,
                                "CSM: DoReceiveMessages() no device for handling message, dropping: {0} (will only be logged once)", 
                                message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The do update devices settings.
        /// </summary>
        private void DoUpdateDevicesSettings()
        {
            foreach (var device in this.deviceFunctionalities)
            {
                device.UpdateSettings();
            }
        }

        #endregion // Private Methods
    }
}
