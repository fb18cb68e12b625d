namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Target platform for NovaScope devices
    /// </summary>
    public enum EApplicationType
    {
        /// <summary>
        /// PC with 1920x1200 or above screen format
        /// </summary>
        Nova,

        /// <summary>
        /// HP4510 with 800x600 screenformat
        /// </summary>
        Portapres,

        #region Running program (ApplicationType.TypeOfApplication)

        /// <summary>
        /// Simulator program
        /// </summary>
        Simulator,

        /// <summary>
        /// Calibration program
        /// </summary>
        Calibration,

        /// <summary>
        /// NOVAScope CRT program
        /// </summary>
        NovaScopeCrt,

        /// <summary>
        /// Adding program
        /// </summary>
        Adding,

        /// <summary>
        /// Licence manager program
        /// </summary>
        LicenseManager,

        /// <summary>
        /// Monitor program
        /// </summary>
        Monitor,

        #endregion
    }
}
