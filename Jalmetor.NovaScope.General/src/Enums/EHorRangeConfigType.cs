namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines the acceptable horizontal range configuration types.
    /// </summary>
    public enum EHorRangeConfigType
    {
        /// <summary>
        /// There is no horizontal range configuration.
        /// </summary>
        None,

        /// <summary>
        /// The Horizontal range unit is known as Sweep speed 
        /// </summary>
        TraceSpeed,

        /// <summary>
        /// The Horizontal range unit is know in seconds
        /// </summary>
        TimeInSeconds
    }
}
