/*
 * Holds fan-controller settings and expansion-board status for data binding, and tracks whether
 * the user has edited the settings. The two Set methods parse received byte collections into
 * backing fields, stamp the receive time and raise PropertyChanged for the affected names. They
 * write the fields directly, so received data never counts as a user edit. Each public fan-setting
 * setter instead calls OnPropertyChanged with setIsModified true, which sets IsModified and,
 * through UpdateUi, refreshes the derived flags. CommitRequest and GetRequest are flags set by the
 * debug window's buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.ComponentModel;
using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.Debug
{
    public class DebugHwInfo : INotifyPropertyChanged
    {
        internal DebugHwInfo()
        {
        }

        public string FirmwareVersion { get; set; } = string.Empty;

        public string SoftwareVersion { get { return VersionInformation.Version; } }

        public int CpuLoad { get; private set; }

        public byte Temperature { get; private set; }

        /// <summary>
        /// The no-op initial handler lets OnPropertyChanged raise the event whether or not any view
        /// has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged = (_, _) => { };

        private bool isModified = false;
        /// <summary>
        /// The setter calls UpdateUi because CanCommit and the other derived flags depend on this
        /// value.
        /// </summary>
        public bool IsModified { get { return this.isModified; } private set { this.isModified = value; this.UpdateUi(); } }

        private bool commitRequest = false;
        public bool CommitRequest { get { return this.commitRequest; } set { this.commitRequest = value; this.UpdateUi(); } }

        /// <summary>
        /// True only after a user edit and before a commit is requested; received settings clear
        /// IsModified and so turn it false again.
        /// </summary>
        public bool CanCommit { get { return this.IsModified && !this.CommitRequest; } }

        private DateTime lastUpdateFanControl;
        /// <summary>
        /// H:mm:ss shows the hour without padding, as in 9:05:03. The stored time is UTC, and
        /// before any settings arrive the default DateTime shows as 0:00:00.
        /// </summary>
        public string LastUpdate { get { return string.Format(CultureInfo.CurrentCulture, "{0:H:mm:ss}", this.lastUpdateFanControl); } }

        private DateTime lastUpdateStatus;
        public string LastUpdateStatus { get { return string.Format(CultureInfo.CurrentCulture, "{0:H:mm:ss}", this.lastUpdateStatus); } }

        public bool GetRequest { get; set; }

        /// <summary>
        /// -1 means no settings have been received yet; FanControlModeString then gives Unknown and
        /// IsFanEnabled is false.
        /// </summary>
        private int fanControlMode = -1;

        public bool IsFanAutoControlled { get { return this.FanControlMode == 0; } }

        /// <summary>
        /// Modes 0 (Auto) and 1 (On) count as enabled; 2 (Off), -1 and any other value do not.
        /// </summary>
        public bool IsFanEnabled { get { int mode = this.FanControlMode; return mode >= 0 && mode < 2; } }

        public string FanControlModeString
        {
            get
            {
                switch (this.FanControlMode)
                {
                    case 0:  return "Auto";
                    case 1:  return "On";
                    case 2:  return "Off";
                    default: return "Unknown";
                }
            }
        }

        public int FanControlMode
        {
            get
            {
                return this.fanControlMode;
            }

            set
            {
                this.fanControlMode = value;
                // Passing true marks the settings as user-modified, which is why received data
                // must bypass this setter.
                this.OnPropertyChanged(nameof(this.FanControlMode), true);
            }
        }

        private int fanControlMaxPwm;
        public int FanControlMaxPwm
        {
            get
            {
                return this.fanControlMaxPwm;
            }

            set
            {
                this.fanControlMaxPwm = value;
                this.OnPropertyChanged(nameof(this.FanControlMaxPwm), true);
            }
        }

        private int temperatureSetPoint;
        public int TemperatureSetPoint
        {
            get
            {
                return this.temperatureSetPoint;
            }

            set
            {
                this.temperatureSetPoint = value;
                this.OnPropertyChanged(nameof(this.TemperatureSetPoint), true);
            }
        }

        private int temperatureMinimum;
        public int TemperatureMinimum
        {
            get
            {
                return this.temperatureMinimum;
            }

            set
            {
                this.temperatureMinimum = value;
                this.OnPropertyChanged(nameof(this.TemperatureMinimum), true);
            }
        }

        private double fanControlProportionalGain;
        public double FanControlProportionalGain
        {
            get
            {
                return this.fanControlProportionalGain;
            }

            set
            {
                this.fanControlProportionalGain = value;
                this.OnPropertyChanged(nameof(this.FanControlProportionalGain), true);
            }
        }

        private double fanControlIntegralGain;
        public double FanControlIntegralGain
        {
            get
            {
                return this.fanControlIntegralGain;
            }

            set
            {
                this.fanControlIntegralGain = value;
                this.OnPropertyChanged(nameof(FanControlIntegralGain), true);
            }
        }

        /// <summary>
        /// Expects at least eight bytes: mode, maximum PWM, temperature set point and temperature
        /// minimum, then the two gains as big-endian 16-bit values in thousandths. For example,
        /// bytes 0x04 0xB0 give 1200 / 1000 = 1.2. A shorter collection throws at the first missing
        /// index, and the catch logs it. Fields read before that index stay updated, while
        /// IsModified and the timestamp stay unchanged.
        /// </summary>
        public void SetFanSettings(Collection<byte> value)
        {
            try
            {
                this.fanControlMode = value[0];
                this.fanControlMaxPwm = value[1];
                this.temperatureSetPoint = value[2];
                this.temperatureMinimum = value[3];
                this.fanControlProportionalGain = ((value[4] << 8) | value[5]) / 1000.0;
                this.fanControlIntegralGain = ((value[6] << 8) | value[7]) / 1000.0;
                // Cleared after the fields are stored, so the UpdateUi pass it triggers reports
                // the received mode; fresh device data then disables commit until the user edits
                // again.
                this.IsModified = false;
                this.lastUpdateFanControl = DateTime.UtcNow;
                this.UpdateUiFanSettings();
            }
            catch (Exception e)
            {
                Console.WriteLine("invalid fan settings received: " + e);
            }
        }

        /// <summary>
        /// Reads byte 1 as CPU load and byte 4 as temperature, so at least five bytes are needed.
        /// With fewer, the read throws and is logged, and the timestamp is not updated.
        /// </summary>
        public void SetExpansionBoardStatus(Collection<byte> value)
        {
            try
            {
                this.CpuLoad = value[1];
                this.Temperature = value[4];
                this.lastUpdateStatus = DateTime.UtcNow;

                this.UpdateUiExpansionBoardStatus();
            }
            catch (Exception e)
            {
                Console.WriteLine("invalid status received: " + e);
            }
        }

        /// <summary>
        /// Passes false so these notices never set IsModified. With true, IsModified's setter would
        /// call UpdateUi again and recurse.
        /// </summary>
        internal void UpdateUi()
        {
            this.OnPropertyChanged(nameof(this.IsModified), false);
            this.OnPropertyChanged(nameof(this.CommitRequest), false);
            this.OnPropertyChanged(nameof(this.CanCommit), false);
            this.OnPropertyChanged(nameof(this.IsFanAutoControlled), false);
            this.OnPropertyChanged(nameof(this.IsFanEnabled), false);
            this.OnPropertyChanged(nameof(this.FanControlModeString), false);
        }

        private void UpdateUiFanSettings()
        {
            this.OnPropertyChanged(nameof(this.FanControlMode), false);
            this.OnPropertyChanged(nameof(this.FanControlMaxPwm), false);
            this.OnPropertyChanged(nameof(this.TemperatureSetPoint), false);
            this.OnPropertyChanged(nameof(this.TemperatureMinimum), false);
            this.OnPropertyChanged(nameof(this.FanControlProportionalGain), false);
            this.OnPropertyChanged(nameof(this.FanControlIntegralGain), false);
            this.OnPropertyChanged(nameof(this.LastUpdate), false);
        }

        private void UpdateUiExpansionBoardStatus()
        {
            this.OnPropertyChanged(nameof(this.FirmwareVersion), false);
            this.OnPropertyChanged("MainLoopTime", false);
            this.OnPropertyChanged(nameof(this.CpuLoad), false);
            this.OnPropertyChanged(nameof(this.Temperature), false);
            this.OnPropertyChanged("Overload", false);
            this.OnPropertyChanged("FanActive", false);
            this.OnPropertyChanged("FanError", false);
            this.OnPropertyChanged("HeartbeatTimeout", false);
            this.OnPropertyChanged(nameof(this.LastUpdateStatus), false);
        }

        /// <summary>
        /// When setIsModified is true, IsModified's setter runs UpdateUi first, so the derived
        /// flags are announced before the named property.
        /// </summary>
        private void OnPropertyChanged(string property, bool setIsModified)
        {
            if (setIsModified)
            {
                this.IsModified = true;
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
