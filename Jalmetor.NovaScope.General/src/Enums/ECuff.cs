namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enumeration is the signal available from physiological measurements.
    /// </summary>
    /// <remarks>
    /// The values of the names CONFLICT with order of 'enum MeasurementSettings.Signal' members!
    /// </remarks>
    public enum ECuff
    {
        /// <summary>
        /// Second cuff was active at the time.
        /// </summary>
        Cuff2 = -2,

        /// <summary>
        /// First cuff was active at the time.
        /// </summary>
        Cuff1 = -1,

        /// <summary>
        /// Cuff state is unknown or irrelevant.
        /// </summary>
        Unknown = 0,
    }
}
