/*
 * Holds the page paths used to open views by name as static read-only strings; the first six are
 * public, and the rest are visible only inside this assembly.
 */
namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    /// <summary>
    /// Values are page paths relative to the view root; pages without a folder prefix lie at the
    /// root rather than under Dialogs.
    /// </summary>
    public static class DialogNames
    {
        #region Member variables

        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the value at run
        /// time and are not left holding a copy baked in when they were compiled.
        /// </summary>
        public static readonly string GraphTrend = "GraphTrend.xaml";

        public static readonly string GraphWaveform = "GraphWaveform.xaml";

        public static readonly string MarkerDefinitions = "MarkerDefinitions.xaml";

        public static readonly string NumericValues = "NumericValues.xaml";

        public static readonly string SignalSettings = "SignalSettings.xaml";

        /// <summary>
        /// This is the only public entry under the Dialogs folder; the five public entries above it
        /// resolve at the view root.
        /// </summary>
        public static readonly string DirectoryBrowser = "Dialogs/DirectoryBrowser.xaml";

        /// <summary>
        /// Entries from here on are internal, so only this assembly can open these pages by name.
        /// </summary>
        internal static readonly string ConfirmationDialog = "Dialogs/ConfirmationDialog.xaml";
        internal static readonly string LoginDialog = "Dialogs/LoginDialog.xaml";
        internal static readonly string DeleteDirectory = "Dialogs/DeleteDirectory.xaml";
        internal static readonly string ExportData = "Dialogs/ExportData.xaml";
        internal static readonly string ExportLogs = "Dialogs/ExportLogs.xaml";
        internal static readonly string ExportSettingProfiles = "Dialogs/ExportSettingProfiles.xaml";

        /// <summary>
        /// This internal page has no folder prefix, so it resolves at the view root and not under
        /// Dialogs, unlike its neighbours.
        /// </summary>
        internal static readonly string HwStatusList = "HwStatusList.xaml";

        internal static readonly string SelectPrinter = "Dialogs/SelectPrinter.xaml";
        internal static readonly string RemotePasswords = "Dialogs/RemotePasswords.xaml";
        internal static readonly string MarkerList = "Dialogs/MarkerList.xaml";
        internal static readonly string RecordingList = "Dialogs/RecordingList.xaml";
        internal static readonly string SelectMarkerText = "Dialogs/SelectMarkerText.xaml";
        internal static readonly string StopMeasurementDialog = "Dialogs/StopMeasurementDialog.xaml";

        /// <summary>
        /// Like HwStatusList, this page sits at the view root even though the entries around it are
        /// in Dialogs.
        /// </summary>
        internal static readonly string WelcomeControl = "WelcomeControl.xaml";

        internal static readonly string LicenseMenu = "Dialogs/LicenseMenu.xaml";
        internal static readonly string FlashNibpm = "Dialogs/FlashNibpm.xaml";
        internal static readonly string MeasurementData = "Dialogs/MeasurementData.xaml";
        internal static readonly string ECGDialog = "Dialogs/ECGDialog.xaml";
        internal static readonly string CuffSettings = "Dialogs/CuffSettings.xaml";
        internal static readonly string MeasurementSettings = "Dialogs/MeasurementSettings.xaml";
        internal static readonly string ManageUserProfiles = "Dialogs/ManageUserProfiles.xaml";

        /// <summary>
        /// The file name is spelled AVDelaySettings while the field is AvDelaySettings, so a
        /// renamed or moved page must match this exact string.
        /// </summary>
        internal static readonly string AvDelaySettings = "Dialogs/CRT/AVDelaySettings.xaml";
        /// <summary>
        /// CRT pages lie one folder deeper, under Dialogs/CRT.
        /// </summary>
        internal static readonly string CrtSettings = "Dialogs/CRT/CrtSettings.xaml";

        #region GAT

        /// <summary>
        /// Field names here drop the Dialog suffix that the page file names carry, so search by the
        /// path string, not the field name, when locating the page.
        /// </summary>
        internal static readonly string ManeuverSettings = "Dialogs/GAT/ManeuverSettingsDialog.xaml";
        internal static readonly string StepSettings = "Dialogs/GAT/StepSettingsDialog.xaml";
        internal static readonly string ConfirmDrugNameDialog = "Dialogs/GAT/ConfirmDrugNameDialog.xaml";

        #endregion GAT

        #region HardwareMaintenace

        /// <summary>
        /// Maintenance pages, one per hardware kind, lie in the Dialogs/HardwareMaintenance
        /// subfolder.
        /// </summary>
        internal static readonly string HardwareMaintenanceJalmetor1000 = "Dialogs/HardwareMaintenance/Jalmetor1000Maintenance.xaml";
        internal static readonly string HardwareMaintenanceNanoCore = "Dialogs/HardwareMaintenance/NanoCoreMaintenance.xaml";
        internal static readonly string HardwareMaintenanceOhmeda = "Dialogs/HardwareMaintenance/OhmedaMaintenance.xaml";
        internal static readonly string HardwareMaintenanceAdvantageAP = "Dialogs/HardwareMaintenance/AdvantageAPMaintenance.xaml";
        internal static readonly string HardwareMaintenanceMelrotorECG = "Dialogs/HardwareMaintenance/MelrotorEcgMaintenance.xaml";
        /// <summary>
        /// This calibration page shares the maintenance folder without being tied to a single
        /// hardware kind.
        /// </summary>
        internal static readonly string AnalogIOCalibration = "Dialogs/HardwareMaintenance/AnalogIOCalibration.xaml";

        #endregion HardwareMaintenace

        #endregion Member variables
    }
}
