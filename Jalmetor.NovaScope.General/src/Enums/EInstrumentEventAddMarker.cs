namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// What kind of instrument event has occurred.
    /// </summary>
    public enum EInstrumentEventAddMarker
    {
        /// <summary>
        /// Unknown signal source
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Measurement is being started
        /// </summary>
        StartMeasurement = 1,

        /// <summary>
        /// Measurement is being stopped
        /// </summary>
        StopMeasurement = 2,

        /// <summary>
        /// User-defined event timestamp
        /// </summary>
        UserMarker = 3,

        /// <summary>
        /// instrument switched to battery mode and battery level is low (battery capacity will last about 10 minutes)
        /// </summary>
        BatteryLowDetected = 4,

        /// <summary>
        /// instrument switched to battery mode and battery level is critical (battery capacity will last only about 5 minutes)
        /// </summary>
        BatteryCriticalDetected = 5,

        /// <summary>
        /// battery is replaced, old battery was possibly defect or draining within a short time even from fully charged
        /// </summary>
        BatteryReplaceEvent = 6,

        /// <summary>
        /// Measurement is being paused (e.g. shut down while in battery mode), measurement is NOT being stopped
        /// </summary>
        PauseMeasurement = 7,

        /// <summary>
        /// Measurement is being resumed (e.g. restart after power outlet was connected while internal battery contained sufficient capacity), automatically followed by StartMeasurement event
        /// </summary>
        ResumeMeasurement = 8,

        /// <summary>
        /// NovaScope starts data record
        /// </summary>
        StartRecording = 9,

        /// <summary>
        /// NovaScope stops data record
        /// </summary>
        StopRecording = 10,

        /// <summary>
        /// NovaScope took with executing stop recording operation too long
        /// </summary>
        StopRecordingTimeout = 11,

        /// <summary>
        /// Instrument detected battery temperature shut-off limit
        /// </summary>
        MainBatteryCriticalTemperature = 12,

        /// <summary>
        /// Backup battery charge stopped because of temperature issues
        /// </summary>
        BackupBatteryCriticalTemperature = 13,

        /// <summary>
        /// Instrument informed that cuff 1 is used for the measurement (usually, it starts with cuff 1)
        /// </summary>
        Cuff1Active = 14,

        /// <summary>
        /// Instrument informed that cuff 2 is used for the measurement (usually, it takes over cuff 1, if defined in cuff settings)
        /// </summary>
        Cuff2Active = 15,

        #region Portapres Device

        /// <summary>
        /// Portapres - No device timestamps are present in data stream but nanocore status is "on" (feedback from physiocal not received)
        /// </summary>
        PortapresDeviceTimestampsMissingNanoCore = 224,

        /// <summary>
        /// Portapres - No device timestamps are present in data stream as well as nanocore status is "off"
        /// </summary>
        PortapresDeviceTimestampsMissingNanoCoreNoPower = 225,

        /// <summary>
        /// Portapres - Device timestamps missing, NanoCore off (communication device off) and Sensor off (detected feedback e.g. GetHardwareInfo)
        /// </summary>
        PortapresDeviceTimestampsMissingNanoCorePortapresNoPower = 226,
        
        /// <summary>
        /// Portapres - No live data, device status set to OFF
        /// </summary>
        PortapresDeviceNoLiveData = 227,

        /// <summary>
        /// Portapres - Live data, device status is set to ON, but the communicators operating mode is currently not SYNCHRONIZED, something is wrong
        /// </summary>
        PortapresDeviceLiveData = 228,

        /// <summary>
        /// Portapres - Data is lost and the following number of btb packets sent until the next data is not true since they were lost during saving
        /// </summary>
        PortapresDeviceDataLost = 229,
        #endregion

        #region Portapres device events handled in Measurement.HardwareSignalEvent

        /// <summary>
        /// Portapres - panic button pressed
        /// </summary>
        PanicButtonPressed = 230,

        /// <summary>
        /// Portapres - fast mid slot (pulse hold) event
        /// </summary>
        FastMidSlot = 231,

        /// <summary>
        /// Portapres - fast bottom slot (pulse hold) event
        /// </summary>
        FastBottomSlot = 232,

        /// <summary>
        /// Portapres - power reconnected
        /// </summary>
        PowerReconnect = 233,

        /// <summary>
        /// Portapres - automatic download started
        /// </summary>
        AutomaticDownload = 234,

        /// <summary>
        /// Portapres - instrument running, repeated every minute
        /// </summary>
        InstrumentRunning = 235,
        #endregion
    }
}
