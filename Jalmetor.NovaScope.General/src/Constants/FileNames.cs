namespace Jalmetor.NovaScope.General.Constants
{
    /// <summary>
    /// File names for settings, marks and results.
    /// </summary>
    public static class FileNames
    {
        #region Shared

        /// <summary>
        /// File name for the fake file system mark for valid measurements
        /// </summary>
        public const string ValidMeasurementMark = "is_measurement";

        /// <summary>
        /// File name for the fake file system mark for invalid measurements
        /// </summary>
        public const string InvalidMeasurementMark = "is_invalidMeasurement";

        #endregion Shared

        #region System level

        /// <summary>
        /// System configuration file.
        /// </summary>
        public const string SystemSettings = "SystemSettings.xml";

        /// <summary>
        /// Machine settings file.
        /// </summary>
        public const string MachineSettings = "MachineSettings.xml";

        /// <summary>
        /// Factory settings file.
        /// </summary>
        public const string FactorySettings = "FactorySettings.xml";

        #endregion System level

        #region User profiles

        /// <summary>
        /// Measurement settings file.
        /// </summary>
        public const string MeasurementSettings = "Measurement.xml";

        /// <summary>
        /// NIBPMHW_INSTRUMENT_SETTINGS_XML dump.
        /// </summary>
        public const string InstrumentSettings = "InstrumentSettings.xml";

        /// <summary>
        /// previously SYSTEM_STATE
        /// </summary>
        public const string SystemState = "State.xml";

        /// <summary>
        /// the settings of a yser profile, only valid in legacy installations
        /// </summary>
        public const string ProfileSettings = "ProfileSettings.xml";

        /// <summary>
        /// File name for the state results.
        /// </summary>
        public const string StateResults = "StateResults.xml";

        /// <summary>
        /// xml file with counters of the software
        /// </summary>
        public const string SystemCounters = "Counters.xml";

        /// <summary>
        /// ExpansionBoard Firmware version file pattern
        /// </summary>
        public const string ExpansionBoardFirmwareVersion = "ExpansionBoard_$NIBPM_TYPE$.version.txt";
        
        #endregion User profiles

        #region GAT
        /// <summary>
        /// xml file with all test results
        /// </summary>
        public const string GatResults = "GATResults.xml";

        /// <summary>
        /// pdf file to show gat report
        /// </summary>
        public const string GatReport = "GATReport.pdf";
        #endregion
    }
}
