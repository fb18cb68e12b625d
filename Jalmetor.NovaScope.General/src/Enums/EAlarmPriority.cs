namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum type defines the priority level of an alarm type.
    /// </summary>
    public enum EAlarmPriority
    {
        /// <summary>
        /// The priority is not defined.
        /// </summary>
        None,

        /// <summary>
        /// Low
        /// </summary>
        Low,

        /// <summary>
        /// Medium
        /// </summary>
        Medium,

        /// <summary>
        /// High
        /// </summary>
        High
    }
}
