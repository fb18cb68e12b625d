namespace Jalmetor.NovaScope.General.Enums.NanoCore
{
    /// <summary>
    /// Cuff identifiers as used in the device communication.
    /// </summary>
    public enum ECuff : byte
    {
        /// <summary>
        /// Cuff is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// First cuff.
        /// </summary>
        Cuff1 = 1,

        /// <summary>
        /// Second cuff.
        /// </summary>
        Cuff2 = 2
    }
}
