namespace Jalmetor.NovaScope.General.Constants
{
    /// <summary>
    /// Folder names used to build paths. The internal members are only visible inside this
    /// assembly.
    /// </summary>
    public static class DirectoryNames
    {
        #region Shared

        /// <summary>
        /// The name of the root for the default user profile.
        /// </summary>
        public const string DefaultProfile = "DefaultUser";

        /// <summary>
        /// The name of the directory with all system related files.
        /// </summary>
        public const string System = "System";

        /// <summary>
        /// The name of the directory with all log files.
        /// </summary>
        public const string Logs = "Logs";

        /// <summary>
        /// Name of the directory with the printer drivers.
        /// </summary>
        public const string PrinterDrivers = "PrinterDrivers";

        /// <summary>
        /// Name of the directory with all screenshots.
        /// </summary>
        public const string Screenshots = "Screenshots";

        /// <summary>
        /// Name of the directory with the PDFs.
        /// </summary>
        public const string Pdf = "PDF";

        /// <summary>
        /// Name of the directory with the license update files.
        /// </summary>
        public const string LicenseUpdateFiles = "LicenseUpdateFiles";

        /// <summary>
        /// Name of the directory with the license files.
        /// </summary>
        public const string LicenseFiles = "LicenseFiles";

        #endregion Shared

        #region Hardcoded OEM level directories

        /// <summary>
        /// The name of the directory with the user profiles.
        /// </summary>
        internal const string UserProfiles = "UserProfiles";

        /// <summary>
        /// The name of the directory with all the measurements on hd.
        /// </summary>
        internal const string MeasurementRoot = "Measurements";

        /// <summary>
        /// The name of the directory with all the his on hd.
        /// </summary>
        internal const string HisRoot = "HIS";

        /// <summary>
        /// The name of the directory with all the measurements for remote saving.
        /// </summary>
        public const string SaveToRemoteSubDirectory = "SaveToRemote";

        /// <summary>
        /// Name of the directory with all the pdfs for Review.
        /// </summary>
        internal const string PdfRoot = MeasurementRoot + "\\" + Pdf;

        /// <summary>
        /// Root path for OEM configuration files.
        /// </summary>
        public const string OemRoot = @"C:\OEM";

        /// <summary>
        /// Name of the directory with all the temporary files
        /// </summary>
        internal const string TemporaryFiles = "TempFiles";
        #endregion

        #region AppData settings
        /// <summary> 
        /// Name of the folder under AppData for PC software. 
        /// </summary>
        public const string PcAppDataSettings = "NOVAScope";

        /// <summary> 
        /// Name of the folder under AppData for portapres software. 
        /// </summary>
        public const string PortapresAppDataSettings = "Portapres";


        /// <summary> 
        /// Name of the folder for packed license files.
        /// </summary>
        public const string PcLicense = "License";

        /// <summary> 
        /// Name of the folder for packed provisional license files.
        /// </summary>
        public const string PcProvisionalLicense = "ProvisionalLicense";

        /// <summary> 
        /// Name of the folder for packed update license files.
        /// </summary>
        public const string PcUpdateLicense = "UpdateLicense";
        #endregion
    }
}
