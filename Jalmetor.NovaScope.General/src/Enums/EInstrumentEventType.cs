namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Type of the event (add marker or update battery level)
    /// </summary>
    public enum EInstrumentEventType
    {
        /// <summary>
        /// Unknown signal source
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Add new instrument marker to system
        /// </summary>
        AddMarker = 0,

        /// <summary>
        /// Remaining battery time in minutes
        /// </summary>
        BatteryRemainingTime = 1,

        /// <summary>
        /// Remaining battery capacity (level) in percent of full operational time
        /// </summary>
        BatteryRemainingPercent = 2,

        /// <summary>
        /// Remaining battery level indicator: 1 = Full, 2 = Normal, 3 = Low, 4 = Critical
        /// </summary>
        BatteryLevel = 3,
    }

}
