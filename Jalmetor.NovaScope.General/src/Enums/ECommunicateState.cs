namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// State of NanoCore device communication.
    /// </summary>
    public enum ECommunicateState
    {
        /// <summary>
        /// Not started (communication object does not exist)
        /// </summary>
        NotStarted = 0,

        /// <summary>
        /// Communication object exists, device communication (or port connection) is not established and activated
        /// </summary>
        Disconnected,

        /// <summary>
        /// Currently trying to connect (build up device communication or port connection)
        /// </summary>
        Connecting,

        /// <summary>
        /// NanoCore device: Device communication is established and currently performs initialization, port connection: currently performs activation
        /// </summary>
        Activating,

        /// <summary>
        /// NanoCore device: Device communication is established, SOH initialized and ready, port connection: Port connection established and activated
        /// </summary>
        Activated,

        /// <summary>
        /// NanoCore device: Device communication is established and SOH is currently shutting down,
        /// port connection: Port connection is currently shutting down (deactivating)
        /// </summary>
        Deactivating,

        /// <summary>
        /// NanoCore device: Device communication is established and currently closes down, port connection: Port connection is currently disconnecting
        /// </summary>
        Disconnecting,

        /// <summary>
        /// NanoCore device: Device communication is established, SOH is started and firmware update is in progress, NIBPM: Firmware check/update in progress
        /// </summary>
        Updating,

        /// <summary>
        /// NanoCore device: Device communication is established, SOH is started and power down phase should start/is starting, communication will stop in ~5s (estimated)
        /// </summary>
        DoPowerDown,

        /// <summary>
        /// There was an error during connection.
        /// </summary>
        Error,

        /// <summary>
        /// No licence: the hardware view shows a single NoLicense status and no internal communication.
        /// </summary>
        NoLicense,

        /// <summary>
        /// Trace mode: no internal communication.
        /// </summary>
        Trace
    }
}
