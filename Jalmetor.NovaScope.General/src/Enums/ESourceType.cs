namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum type defines the type of signal source for a signal.
    /// </summary>
    public enum ESourceType
    {
        /// <summary>
        /// Unknown signal source
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Directly from hardware.
        /// </summary>
        Hardware,

        /// <summary>
        /// From hardware plugin.
        /// </summary>
        HardwarePlugin,

        /// <summary>
        /// Placeholder for a hardware module.
        /// </summary>
        Stub,

        /// <summary>
        /// From an algorithm provided by NiBP Apps.
        /// </summary>
        Algorithm,

        /// <summary>
        /// From data file on disk.
        /// </summary>
        Disk
    }
}
