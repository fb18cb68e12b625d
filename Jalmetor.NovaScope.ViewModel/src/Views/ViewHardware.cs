/*
 * Presents the instrument's hardware state to the UI and forwards hardware commands to the
 * instrument held by the view model manager. Status getters read each device's last reported
 * status on every call: HardwareStatus builds a sorted list of unconfirmed errors and warnings,
 * and the NIBPM, ECG, SpO2 and arm cuff properties read their device's last status. Battery data
 * arrives through HardwareSignalEvent and is kept in fields that the battery getters read,
 * together with the NIBPM online flag. Start, stop and hourly uptime updates write the system
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.HardwareInterface.HardwareDummy;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;
using Jalmetor.NovaScope.HardwareInterface.Ohmeda;
using Jalmetor.NovaScope.HardwareInterface.SpO2;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.Nibpm;

namespace Jalmetor.NovaScope.ViewModel.Views
{
    public class ViewHardware : ViewBase
    {
        /// <summary>
        /// Working list that HardwareStatus clears and refills on every read; callers only get a
        /// filtered copy, never this collection.
        /// </summary>
        private readonly Collection<ViewHwStatusData> hwStatusDatas;
        /// <summary>
        /// Returned by LatestHardwareStatus when there is no unconfirmed error or warning.
        /// </summary>
        private readonly ViewHwStatusData defaultHwStatusData;
        private readonly SettingReference<DeviceIdentificationResults> deviceIdRef;
        /// <summary>
        /// Zero means no battery data has been received, and both battery getters then report no
        /// value.
        /// </summary>
        private TimeSpan timeLeftOnBattery = TimeSpan.Zero;
        /// <summary>
        /// Local time of the last battery event, used to estimate the remaining time while the
        /// NIBPM device is offline.
        /// </summary>
        private DateTime timeLeftOnBatteryNow;
        private ushort batteryLevelPercentage;
        /// <summary>
        /// Time-zone clock value of the last uptime increment; it starts at construction, so the
        /// first increment comes only after more than an hour.
        /// </summary>
        private DateTime uptimeWritten;
        private bool confirmationRequired;

        public ViewHardware(ViewModelManager viewModelManager, SettingReference<DeviceIdentificationResults> deviceIdRef)
            : base(viewModelManager)
        {
            this.deviceIdRef = deviceIdRef;
            this.ResetHardware = false;
            this.AcceptHardware = false;

            this.hwStatusDatas = new Collection<ViewHwStatusData>();
            this.defaultHwStatusData = new ViewHwStatusData(this, viewModelManager.ViewManager, null);
            // Seeds the uptime reference with the same regional clock that UpdateSystemUptime
            // compares against.
            this.uptimeWritten = SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow;
        }

        public IAnalogIo AnalogIODevice
        {
            get { return ViewModelManager?.HwManager.Instrument.AnaIo; }
        }

        public IOhmeda OhmedaDevice
        {
            get { return ViewModelManager?.HwManager.Instrument.Ohmeda; }
        }

        public bool ConfirmationRequired
        {
            get
            {
                return this.confirmationRequired;
            }

            // Raises a change notification so bound views re-read the flag.
            internal set
            {
                this.confirmationRequired = value;
                this.OnPropertyChanged("ConfirmationRequired");
            }
        }

        public bool AcceptHardware { get; set; }

        public bool ResetHardware { get; set; }

        public bool DeviceConnected
        {
            get
            {
                var iDeviceConnected = false;
                foreach (var device in ViewModelManager.HwManager.Instrument.Devices)
                {
                    if (device.IDeviceFunctionality != null)
                    {
                        // At least one device reporting Ok is enough. The manager-level
                        // communication state must also be Activated.
                        iDeviceConnected |= device.IDeviceFunctionality.CommunicationStatus == EHwCommunicationStatus.Ok;
                    }
                }

                return ViewModelManager.HwManager.CommunicateState == ECommunicateState.Activated && iDeviceConnected;
            }
        }

        public bool IsSerialNumberDefined
        {
            get
            {
                // Reads the referenced setting on each call, so a changed serial number shows up
                // without rebuilding this object.
                return !string.IsNullOrEmpty(this.deviceIdRef.Setting.SerialNumber);
            }
        }

        public ReadOnlyCollection<ViewHwStatusData> HardwareStatus
        {
            get
            {
                // Rebuilt from scratch on each read; in the NoLicense state the list holds exactly
                // one dummy entry instead of the device statuses.
                this.hwStatusDatas.Clear();
                if (this.ViewModelManager.HwManager.Instrument.CommunicateState == ECommunicateState.NoLicense)
                {
                    this.hwStatusDatas.Add(new ViewHwStatusData(this.ViewModelManager.ViewHardware, this.ViewModelManager.ViewManager, new HwStatusDummy(EHwCommunicationStatus.NoLicense)));
                }
                else
                {
                    foreach (var device in this.ViewModelManager.HwManager.Instrument.Devices)
                    {
                        if (device.IDeviceFunctionality != null)
                        {
                            // Only each device's last status is used, and devices without
                            // functionality add nothing.
                            this.hwStatusDatas.Add(new ViewHwStatusData(this.ViewModelManager.ViewHardware, this.ViewModelManager.ViewManager, device.IDeviceFunctionality.StatusList.LastStatus));
                        }
                    }
                }

                // Keeps only errors or warnings not yet confirmed, sorted by SortByDateTime into a
                // new list, so earlier results do not change on later reads.
                var onlyErrorsAndWarnings = new List<ViewHwStatusData>(this.hwStatusDatas.Where(s => (s.HasError || s.HasWarning) && !s.IsConfirmed));
                onlyErrorsAndWarnings.Sort(ViewHwStatusData.SortByDateTime);
                return new ReadOnlyCollection<ViewHwStatusData>(onlyErrorsAndWarnings);
            }
        }

        public ViewHwStatusData LatestHardwareStatus
        {
            get
            {
                // Errors take precedence over warnings, each taken as the first in sorted order;
                // for example, a list holding warning A and then error B returns B.
                var result = HardwareStatus;

                var firstErrorStatus = result.FirstOrDefault(s => s.HasError);
                if (firstErrorStatus != null)
                {
                    return firstErrorStatus;
                }

                var firstHardwareStatus = result.FirstOrDefault(s => s.HasWarning);
                if (firstHardwareStatus != null)
                {
                    return firstHardwareStatus;
                }

                return this.defaultHwStatusData;
            }
        }

        public ushort BatteryLevelPercentage
        {
            get
            {
                // Reports 0 when there is no time left, no level, or the NIBPM device is offline,
                // while the stored level stays unchanged for later reads.
                if ((this.timeLeftOnBattery.Ticks == 0) || (this.batteryLevelPercentage == 0) || !this.IsPortapresOnline)
                {
                    return 0;
                }

                return this.batteryLevelPercentage;
            }

            set
            {
                this.batteryLevelPercentage = value;
            }
        }

        public string TimeLeftOnBatteryMinutes
        {
            get
            {
                // With no battery data the text is "----m"; otherwise, while online, the minutes
                // are truncated, so 95.7 minutes gives "95m".
                if ((this.timeLeftOnBattery.Ticks == 0) || (this.batteryLevelPercentage == 0))
                {
                    return "----m";
                }

                if (this.IsPortapresOnline)
                {
                    return ((int)this.timeLeftOnBattery.TotalMinutes) + "m";
                }
                else
                {
                    // While offline, the time since the last battery event is subtracted and "m?"
                    // marks the estimate; for example, 95 minutes reported 10.5 minutes ago gives
                    // (int)84.5, so "84m?", and the value can fall below zero.
                    var passedTime = DateTime.Now - this.timeLeftOnBatteryNow;
                    return ((int)(this.timeLeftOnBattery.TotalMinutes - passedTime.TotalMinutes)) + "m?";
                }
            }

            set
            {
                // Parses minutes in the invariant culture, so "12.5" is 12.5 minutes; double.Parse
                // throws on null or non-numeric text. Only the duration changes, so the offline
                // estimate still counts from the last battery event.
                this.timeLeftOnBattery = TimeSpan.FromMinutes(double.Parse(value, CultureInfo.InvariantCulture));
            }
        }
        
        public INibpm NIBPMDevice
        {
            get { return ViewModelManager.HwManager.Instrument.Nibpm; }
        }

        private INibpmStatus NIBPMHardwareStatus
        {
            get
            {
                // Null when there is no last status or it is not an NIBPM status; the HCU and cuff
                // properties below then fall back to false, "-" or the Unknown text.
                if (NIBPMDevice.StatusList.LastStatus is INibpmStatus)
                {
                    return NIBPMDevice.StatusList.LastStatus as INibpmStatus;
                }
                return null;
            }
        }

        public bool IsPortapresNano
        {
            get { return NIBPMDevice.IsPortapresNano; }
        }

        public bool IsPortapresOnline
        {
            get { return NIBPMDevice.IsOnline; }
        }

        public string HCUStatus
        {
            get
            {
                var mode = this.ViewModelManager.HwManager.CommunicateState;
                // These communication states return before the NIBPM status is read at all.
                if (mode == ECommunicateState.NoLicense || mode == ECommunicateState.Trace)
                {
                    return LanguageStore.Instance.GetString("ViewHardware.NoInternalCommunication");
                }

                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    // A last error id of 28 or a current warning id of 7 overrides the reported
                    // HCU status with the Unknown text.
                    if (status.LastErrorId == 28 || status.CurrentWarningId == 7)
                    {
                        return LanguageStore.Instance.GetString("NibpmHCUStatus.Unknown");
                    }
                    // The language key is built from the enum name, so each HcuStatus value maps
                    // to its own key; for example, Zeroed reads "NibpmHCUStatus.Zeroed".
                    return LanguageStore.Instance.GetString(string.Format("NibpmHCUStatus.{0}", status.HcuStatus.ToString()));
                }

                return LanguageStore.Instance.GetString("NibpmHCUStatus.Unknown");
            }
        }

        public bool HCUZeroed
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    return status.HcuStatus == NibpmHcuStatus.Zeroed;
                }
                return false;
            }
        }

        public bool HCUConnected
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    // Both NotConnected and the raw value -1 count as not connected.
                    return status.HcuStatus != NibpmHcuStatus.NotConnected && (int)(status.HcuStatus) != -1;
                }
                return false;
            }
        }

        public bool HCUValidForMeasurement
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    // True exactly when the HCU is zeroed or HCUConnected would be false, so a
                    // connected HCU in any other state, such as Failed, gives false.
                    return (status.HcuStatus == NibpmHcuStatus.Zeroed || status.HcuStatus == NibpmHcuStatus.NotConnected || (int)status.HcuStatus == -1);
                }
                return false;
            }
        }

        public bool HCUZeroFailed
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    return status.HcuStatus == NibpmHcuStatus.Failed;
                }
                return false;
            }
        }
        
        public bool CuffSwitchingEnabled
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    // The raw values -1 and -2 are excluded along with Unknown.
                    return status.CuffUsage != ECuffUsage.Unknown && (int)(status.CuffUsage) != -1 && (int)(status.CuffUsage) != -2;
                }
                return false;
            }
        }

        public bool Cuff1Active
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    // Requested and current cuff must both be -1; while they differ, neither this
                    // nor Cuff2Active is true.
                    return (int)(status.RequestedCuff) == -1 && (int)(status.CurrentCuff) == -1;
                }
                return false;
            }
        }

        public bool Cuff2Active
        {
            get
            {
                var status = NIBPMHardwareStatus;
                if (status != null)
                {
                    return (int)(status.RequestedCuff) == -2 && (int)(status.CurrentCuff) == -2;
                }
                return false;
            }
        }

        public string TimeTillCuffSwitch
        {
            get
            {
                if (CuffSwitchingEnabled)
                {
                    var status = NIBPMHardwareStatus;
                    if (status?.Mode == NibpmDeviceMode.Idle)
                    {
                        // Matching cuffs show a countdown; while they differ, an arrow shows the
                        // direction of the pending switch, "<<" when the requested raw value is -1
                        // and ">>" otherwise.
                        if(status.RequestedCuff == status.CurrentCuff)
                        {
                            // The millisecond value is divided by 1000. For example, 45000 ms gives
                            // "45s", and 90000 ms is 1.5 minutes, which rounds up to "2m". Negative
                            // values, or more than 60 minutes, show "-".
                            var timeLeftSeconds = status.TimeTillCuffSwitchMilliseconds / 1000d;
                            double timeLeftMinutes = (double)(timeLeftSeconds) / 60d;
                            if (timeLeftSeconds < 0 || timeLeftMinutes > 60) return "-";
                            return (timeLeftMinutes < 1 ? string.Format(CultureInfo.CurrentCulture, "{0}s", Math.Ceiling(timeLeftSeconds)) : string.Format(CultureInfo.CurrentCulture, "{0}m", Math.Ceiling(timeLeftMinutes)));
                        }
                        else
                        {
                            return (int)(status.RequestedCuff) == -1 ? "<<" : ">>";
                        }
                    }
                    if(status?.Mode == NibpmDeviceMode.Error)
                    {
                        // In Error mode the device's retry time is used instead of the status
                        // value; for example, 4500 ms gives "! 5", and anything over 1000 seconds
                        // falls through to "-".
                        double timeLeftSeconds = NIBPMDevice.TimeTillCuffRetryMilliseconds / 1000d;
                        if(timeLeftSeconds <= 1000)
                        {
                            return string.Format(CultureInfo.CurrentCulture, "! {0}", Math.Ceiling(timeLeftSeconds));
                        }
                    }
                }
                return "-";
            }
        }
        
        public IEcg EcgDevice
        {
            get { return ViewModelManager.HwManager.Instrument.Ecg; }
        }

        public IEcgStatus EcgHardwareStatus
        {
            get
            {
                // Null when the last status is missing or not an ECG status, which makes
                // EcgPacemakerDetected report false.
                if (EcgDevice.StatusList.LastStatus is IEcgStatus)
                {
                    return EcgDevice.StatusList.LastStatus as IEcgStatus;
                }
                return null;
            }
        }

        public EEcgLineFrequencyFilter EcgLineFrequencyFilter
        {
            get { return EcgDevice.LineFrequencyFilter; }
        }

        public bool EcgPacemakerDetected
        {
            get
            {
                var status = EcgHardwareStatus;
                if (status != null)
                {
                    return status.PacemakerDetected;
                }
                return false;
            }
        }

        public bool EcgChannelSelectionRequired
        {
            get { return EcgDevice.ConnectedCable == EEcgCable.ThreeLeads; }
        }

        public ISpO2 SpO2Device
        {
            get { return ViewModelManager.HwManager.Instrument.SpO2; }
        }

        public ISpO2Status SpO2HardwareStatus
        {
            get
            {
                if (SpO2Device.StatusList.LastStatus is ISpO2Status)
                {
                    return SpO2Device.StatusList.LastStatus as ISpO2Status;
                }
                return null;
            }
        }

        public IArmCuff ArmCuffDevice
        {
            get { return ViewModelManager.HwManager.Instrument.ArmCuff; }
        }

        public string ArmCuffHardwareStatus
        {
            get
            {
                // The not-connected text is returned only when there is no last status; any last
                // status takes precedence, and its message comes from a status wrapper with no
                // owner or view manager.
                var statusMessage = ArmCuffDevice.IsConnected ? string.Empty : LanguageStore.Instance.GetString("ViewHardware.ArmCuffNotConnected");
                var status = ArmCuffDevice.StatusList.LastStatus;
                if (status != null)
                {
                    var statusData = new ViewHwStatusData(null, null, status);
                    return statusData.Message;
                }
                return statusMessage;
            }
        }

        public void Reset(bool init)
        {
            if (init)
            {
                // When init is set, the final idle state is written before the instrument reset; a
                // null ViewStateInformation skips the write.
                ViewModelManager.ViewStateInformation?.WriteFinalIdleState();
            }
            ViewModelManager.HwManager.Instrument.Reset();
        }

        public void HardwareSignalEvent(object sender, EventArgs<InstrumentEvent> e)
        {
            var eventArgs = e.Value;
            // Only BatteryLevel events are handled. The payload is cast to a tuple of percentage
            // and minutes, and the cast throws if it is another type.
            if (eventArgs?.EventType == EInstrumentEventType.BatteryLevel)
            {
                var data = (Tuple<ushort, ushort>)eventArgs?.EventTypeData;
                // A null payload zeroes both values. A payload of (80, 120) gives 80 percent and
                // 120 minutes, timestamped with DateTime.Now, the same clock that the offline
                // estimate uses.
                this.BatteryLevelPercentage = data != null ? data.Item1 : (ushort)0;
                this.timeLeftOnBattery = TimeSpan.FromMinutes(data == null ? 0 : data.Item2);
                this.timeLeftOnBatteryNow = DateTime.Now;
            }
        }

        public void ZeroHCU()
        {
            // Does nothing when the instrument has no NIBPM device.
            if (ViewModelManager.HwManager.Instrument.Nibpm != null)
            {
                ViewModelManager.HwManager.Instrument.Nibpm.ZeroHcu();
            }
        }

        protected internal override void UpdateUi()
        {
            // Passes an empty name, which under the INotifyPropertyChanged convention tells
            // bindings that every property changed, so each getter, including HardwareStatus, is
            // evaluated again.
            this.OnPropertyChanged(string.Empty);
        }

        internal void InitializeHardware()
        {
            ViewModelManager.HwManager.Instrument.InitializeAllDevices();
        }

        internal void StartHardware()
        {
            // The counters are written before the devices start, and in StopHardware after they
            // stop, so they are saved at both ends of a run.
            SystemCounters.Instance.Write();
            ViewModelManager.HwManager.Instrument.StartAllDevices();
        }

        internal void StopHardware()
        {
            ViewModelManager.HwManager.Instrument.StopAllDevices();
            SystemCounters.Instance.Write();
        }

        internal void UpdateSystemUptime()
        {
            var now = SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow;
            // Each check more than an hour after the last increment adds one hour; the reference
            // is reset to the current time, not advanced by one hour, so a start at 0:00 and a
            // check at 1:20 increment once, and the next increment needs a check after 2:20. A
            // missing counter is skipped, but the counters are still written.
            if (now - this.uptimeWritten > TimeSpan.FromHours(1))
            {
                SystemCounters.Instance.Get("UptimeHours")?.Increment();
                SystemCounters.Instance.Write();
                this.uptimeWritten = SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow;
            }
        }
    }
}
