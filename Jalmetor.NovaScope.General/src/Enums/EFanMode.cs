namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines the possible values for fan mode.
    /// </summary>
    public enum EFanMode
    {
        /// <summary>
        /// Fan operates in automatic speed mode based on the temperature of the hardware.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Fan always operates at full speed ignoring the temperature of the hardware.
        /// </summary>
        On,

        /// <summary>
        /// Fan does not operate ignoring the temperature of the hardware.
        /// </summary>
        Off,
    };
}
