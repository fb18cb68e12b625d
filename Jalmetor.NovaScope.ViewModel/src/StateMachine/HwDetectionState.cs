using System;
using System.Globalization;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the state where the software attempts to detect or verify the hardware.
    /// </summary>
    internal class HwDetectionState : State
    {
        /// <summary>
        /// Read once per state instance; each new HwDetectionState reloads the timeout.
        /// </summary>
        private readonly GeneralSystemSettings generalSystemSettings;

        /// <summary>
        /// True only when the driver reports Connected and every available device reports Connected
        /// on the latest poll.
        /// </summary>
        private bool allOk;
        private DateTime detectionStart;
        private TimeSpan detectionTime;
        private bool isConnecting;

        /// <summary>
        /// Initializes a new instance of the <see cref="HwDetectionState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public HwDetectionState(StateMachine stateMachine)
            : base(EApplicationState.HwDetection, stateMachine)
        {
            this.generalSystemSettings = SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
            this.allOk = false;
            this.isConnecting = false;
        }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public override void OnEntry()
        {
            // ensure clean start of automatic connection process (multiple failures can occur, e.g. usb cable unplugged)
            this.StateMachine.ViewModelManager.HwManager.Disconnect();

            // Start of the timeout period. Each entry restarts it after a disconnect.
            this.detectionStart = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow;
        }

        /// <summary>
        /// Called when this instance exits this state.
        /// </summary>
        public override void OnExit()
        {
            // connect instrument services
            this.StateMachine.ViewModelManager.ModelManager.ConnectInstrument();

            if (this.allOk)
            {
                Logger.Info(CultureInfo.InvariantCulture, "HwDetectionState: took {0:0}ms", this.detectionTime.TotalMilliseconds);
            }
            else
            {
                Logger.Info(CultureInfo.InvariantCulture, "HwDetectionState: hardware detection timeout, state was accepted by user");
            }
        }

        /// <summary>
        /// Called at high priority when this instance is the active state.
        /// </summary>
        public override void OnDuringHigh()
        {
            // Leaves for Idle on success or when the user accepted the hardware anyway.
            if (this.allOk || this.StateMachine.ViewModelManager.ViewHardware.AcceptHardware)
            {
                this.StateMachine.ViewModelManager.ViewManager.NavigateTo(PageNames.MainMenu);
                this.StateMachine.SetState(new IdleState(this.StateMachine));
            }
        }

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public override void OnDuringMedium()
        {
            DoHardwareDetection();
        }

        /// <summary>
        /// Called at low priority when this instance is the active state.
        /// </summary>
        public override void OnDuringLow()
        {
        }

        /// <summary>
        /// First medium tick starts the connection; later ticks poll its progress.
        /// </summary>
        private void DoHardwareDetection()
        {
            if (!this.isConnecting)
            {
                // start communicating with hardware instrument
                this.StateMachine.ViewModelManager.HwManager.Connect();

                // Connect is issued only once per entry into this state.
                this.isConnecting = true;
            }
            else
            {
                // automatic connect and update instrument, because xTCS doesn't 'cold-start' like this
                if (this.StateMachine.ViewModelManager.HwManager.CommunicateState == ECommunicateState.Updating)
                {
                    // Firmware update takes priority over the connection checks.
                    this.StateMachine.SetState(new HwUpdateState(this.StateMachine));
                }
                else
                {
                    // check DLL's communication status state
                    var allConnected = this.StateMachine.ViewModelManager.HwManager.CommunicateState == ECommunicateState.Activated;

                    foreach (var device in this.StateMachine.ViewModelManager.HwManager.Instrument.Devices)
                    {
                        var functionality = device.IDeviceFunctionality;
                        // Devices with no functionality, or one that is not available, do not
                        // count against a full connection.
                        if (functionality != null && functionality.IsAvailable)
                        {
                            allConnected &= functionality.CommunicationStatus == EHwCommunicationStatus.Ok;
                        }
                    }

                    this.allOk = allConnected;

                    // how long were we trying to connect automatically?
                    this.detectionTime = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow - this.detectionStart;

                    // The timeout applies only while not fully connected; HardwareDetectionTimeout
                    // is in seconds.
                    var hwDetectionTimeout = !this.allOk &&
                        this.detectionTime.TotalSeconds > this.generalSystemSettings.HardwareDetectionTimeout;

                    // first time, or if timeout has reached...
                    var confirmationRequired = this.StateMachine.ViewModelManager.HwManager.CommunicateState == ECommunicateState.Error ||
                        hwDetectionTimeout;

                    // only update if it's changed to avoid unneccesary notifications
                    if (confirmationRequired != this.StateMachine.HwStatusRef.Setting.ConfirmationRequired)
                    {
                        var hardwareStatusResults = new HardwareStatusResults(this.StateMachine.HwStatusRef.Setting);

                        hardwareStatusResults.ConfirmationRequired = confirmationRequired;

                        this.StateMachine.HwStatusRef.Setting = hardwareStatusResults;
                    }
                }
            }
        }
    }
}
