namespace Jalmetor.NovaScope.HardwareInterface.NIBPM
{
    using System;
    using System.Collections.ObjectModel;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.General.Enums.Nibpm;

    /// <summary>
    /// Interface representing a Nibpm.
    /// Using this interface, the user can do some some like test pressures and trigger a steady pressure.
    /// </summary>
    public interface INibpm : IHwDeviceFunctionality
    {
        /// <summary>
        /// Gets a value indicating whether a stub is in use instead of the hardware.
        /// </summary>
        bool StubInUse { get; }

        /// <summary>
        /// Gets a value indicating whether the Nibpm is online or offline modus
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the physiocal is enabled.
        /// </summary>
        bool PhysiocalEnabled { get; set; }

        /// <summary>
        /// Gets a value indicating whether the physiocal is active, for the physiocal to be active it must be enabled first.
        /// </summary>
        bool PhysiocalActive { get; }

        /// <summary>
        /// Gets the mode of the device.
        /// </summary>
        NibpmDeviceMode Mode { get; }

        /// <summary>
        /// Gets the beats left to next physiocal.
        /// </summary>
        int BeatsToNextPhysiocal { get; }

        /// <summary>
        /// Gets the beats since last physiocal.
        /// </summary>
        int BeatsSincePreviousPhysiocal { get; }

        /// <summary>
        /// Gets marker locations
        /// </summary>
        ReadOnlyCollection<double> Markers { get; }

        /// <summary>
        /// Gets or sets a value indicating whether auto cuff switching should be enabled.
        /// </summary>
        bool IsCuffSwitchingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the cuff usage operational mode.
        /// </summary>
        ECuffUsage CuffUsage { get; set; }

        /// <summary>
        /// Time in milliseconds until the next the HCU retry time-out.
        /// </summary>
        long TimeTillCuffRetryMilliseconds { get; }

        /// <summary>
        /// Gets a value indicating whether the HCU has been zeroed.
        /// </summary>
        bool HcuZeroed { get; }

        /// <summary>
        /// Gets a value indicating whether the HCU is valid for a measurement.
        /// </summary>
        bool HcuValidForMeasurement { get; }

        /// <summary>
        /// Gets a value indicating whether the HCU zero has failed.
        /// </summary>
        bool HcuZeroFailed { get; }

        /// <summary>
        /// Gets a value indicating whether the HCU is connected.
        /// </summary>
        bool HcuConnected { get; }

        /// <summary>
        /// Gets a value indicating whether the HCU has been reconnected.
        /// When this is true, an HCU began new communication so we must flush the Driver Buffers.
        /// </summary>
        bool HcuReconnected { get; }

        /// <summary>
        /// Gets the current status of the HCU.
        /// </summary>
        NibpmHcuStatus HcuStatus { get; }

        /// <summary>
        /// Gets a value indicating whether this is a Nano.
        /// </summary>
        bool IsNanoCoreDriver { get; }

        /// <summary>
        /// Gets a value indicating whether it is a Portapres Nano or not.
        /// </summary>
        bool IsPortapresNano { get; }

        /// <summary>
        /// Gets a value indicating whether the device software requires an update.
        /// </summary>
        bool IsFirmwareUpdateRequired { get; }

        /// <summary>
        ///  Gets a value indicating whether found a valid *.fup firmware update file
        /// </summary>
        bool FoundValidFirmwareFile { get; }

        /// <summary>
        /// Gets the firmware update progress in 0..100%.
        /// </summary>
        int FirmwareUpdateProgress { get; }

        /// <summary>
        /// Gets the firmware update, last result code.
        /// </summary>
        int FirmwareUpdateResultCode { get; }

        /// <summary>
        /// Event handler for changed event
        /// </summary>
        event EventHandler<EventArgs<bool>> OnlineChanged;

        /// <summary>
        /// Event handler for the cuff switch event
        /// </summary>
        event EventHandler<CuffSwitchEventArgs> CuffSwitched;

        /// <summary>
        /// Sets the HCU zero.
        /// </summary>
        void ZeroHcu();

        /// <summary>
        /// Resets the cuff switching process.
        /// </summary>
        void ResetCuffSwitching();

        /// <summary>
        /// Resets the firmware update status.
        /// </summary>
        void ResetFirmwareUpdate();

        /// <summary>
        /// Send update firmware command to the device.
        /// </summary>
        void StartUpdateFirmware();

        /// <summary>
        /// Aborts firmware update.
        /// </summary>
        void AbortUpdateFirmware();
    }
}
