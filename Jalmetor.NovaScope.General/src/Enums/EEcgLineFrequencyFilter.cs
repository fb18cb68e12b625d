namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines available ecg line frequency filters.
    /// </summary>
    public enum EEcgLineFrequencyFilter
    {
        /// <summary>
        /// Unknown filter
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Filter is off
        /// </summary>
        FilterOff = '0', // 48

        /// <summary>
        /// Filter is set to 50Hz
        /// </summary>
        Filter50Hz = '1', // 49

        /// <summary>
        /// Filter is set to 60Hz
        /// </summary>
        Filter60Hz = '2', // 50
    }
}
