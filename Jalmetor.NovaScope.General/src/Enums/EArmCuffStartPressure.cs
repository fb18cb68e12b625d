namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum contains start pressures in mmHg which can be set in cuff settings.
    /// </summary>
    public enum EArmCuffStartPressure
    {
        /// <summary>
        /// StartPressure100
        /// </summary>
        StartPressure100 = 19,

        /// <summary>
        /// StartPressure120
        /// </summary>
        StartPressure120 = 20,

        /// <summary>
        /// StartPressure140
        /// </summary>
        StartPressure140 = 21,

        /// <summary>
        /// StartPressure160
        /// </summary>
        StartPressure160 = 22,

        /// <summary>
        /// StartPressure180
        /// </summary>
        StartPressure180 = 23,

        /// <summary>
        /// No start pressure chosen yet; the arm cuff drivers start with it until a measurement
        /// request sets one.
        /// </summary>
        Automatic = 0,
    }
}
