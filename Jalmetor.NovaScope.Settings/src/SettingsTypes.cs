/*
 * Holds string keys for each kind of settings and result object. Each key equals its own
 * identifier through nameof, so SettingsTypes.PrinterSettings is the string "PrinterSettings".
 */
namespace Jalmetor.NovaScope.Settings
{
    public static class SettingsTypes
    {
        /// <summary>
        /// These are const, so each string is compiled into every assembly that uses it, and
        /// changing one takes effect there only after those assemblies are rebuilt.
        /// </summary>
        public const string GeneralInstrumentSettings = nameof(GeneralInstrumentSettings);

        public const string PrinterSettings = nameof(PrinterSettings);

        public const string ApplicationStateResults = nameof(ApplicationStateResults);

        public const string CrtProtocolSettings = nameof(CrtProtocolSettings);

        /// <summary>
        /// Inside this class, nameof(CrtSystemSettings) resolves to this constant rather than to
        /// the settings class of the same name. Both spell the same text, so the value is
        /// "CrtSystemSettings".
        /// </summary>
        public const string CrtSystemSettings = nameof(CrtSystemSettings);

        public const string GATSettings = nameof(GATSettings);

        public const string WifiDisplaySettings = nameof(WifiDisplaySettings);

        public const string DeviceIdentificationResult = nameof(DeviceIdentificationResult);

        public const string EcgMelrotorSettings = nameof(EcgMelrotorSettings);

        public const string HL7Settings = nameof(HL7Settings);

        public const string FanSettings = nameof(FanSettings);

        public const string FingerCuffSettings = nameof(FingerCuffSettings);

        public const string NetworkSettings = nameof(NetworkSettings);

        public const string HardwareStatusResults = nameof(HardwareStatusResults);

        public const string LicenseStateResult = nameof(LicenseStateResult);

        public const string LiveViewSettings = nameof(LiveViewSettings);

        /// <summary>
        /// Renaming any constant with a refactoring tool also changes its value, because nameof
        /// follows the identifier.
        /// </summary>
        public const string MeasurementSettings = nameof(MeasurementSettings);

        public const string EncryptionSettings = nameof(EncryptionSettings);

        public const string WaveformGraphSettings = nameof(WaveformGraphSettings);

        public const string TrendGraphSettings = nameof(TrendGraphSettings);

        public const string FourGraphsForReportSettings = nameof(FourGraphsForReportSettings);

        public const string NumericalValueSettings = nameof(NumericalValueSettings);

        public const string ViewSignalDataSettings = nameof(ViewSignalDataSettings);

        public const string MarkerSettings = nameof(MarkerSettings);

        public const string PatientSettings = nameof(PatientSettings);

        public const string CompanySettings = nameof(CompanySettings);

        public const string LoginSettings = nameof(LoginSettings);

        public const string PortConfigurationSettings = nameof(PortConfigurationSettings);

        public const string ApplicationConfigSettings = nameof(ApplicationConfigSettings);

        public const string RegionalSettings = nameof(RegionalSettings);

        public const string UserProfileSettings = nameof(UserProfileSettings);

        public const string AnalogIOSettings = nameof(AnalogIOSettings);

        public const string GeneralSystemSettings = nameof(GeneralSystemSettings);

        /// <summary>
        /// Identifiers are unique within a class, so no two constants here can share a value.
        /// </summary>
        public const string LicenseSettings = nameof(LicenseSettings);
    }
}
