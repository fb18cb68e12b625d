namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Available modes for the basic communication bandwidth usage.
    /// </summary>
    public enum EBasicBandwidthMode
    {
        /// <summary>
        /// Unknown signal source
        /// </summary>
        Unknown = 0,

        /// <summary>
        ///  Sets diagnostic mode. In this mode the NanoCore will send one BTB packet per 8 seconds.
        /// </summary>
        Diagnostic = (byte)'0', // (48)

        /// <summary>
        /// Sets monitoring mode. In this mode the NanoCore will send one BTB packet per second.
        /// </summary>
        Monitoring = (byte)'1' // (49)
    }
}
