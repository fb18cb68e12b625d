namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines the available NIBPM hardware types
    /// </summary>
    public enum ENibpmHwType
    {
        /// <summary>
        /// unknown, valid enum value cannot be stored in NovaScope
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Portapres / Humis
        /// </summary>
        Portapres,

        /// <summary>
        /// NanoCore
        /// </summary>
        NanoCore
    }
}
