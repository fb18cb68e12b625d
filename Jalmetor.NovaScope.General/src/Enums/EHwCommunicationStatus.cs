namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// State of device (NanoCore) communication (OEB level concept)
    /// </summary>
    public enum EHwCommunicationStatus
    {
        /// <summary>
        /// (default) the hardware module is Unavailable for operation when the application is started
        /// </summary>
        Unavailable = 0,
        /// <summary>
        /// Hardware not available
        /// </summary>
        Disconnected,
        /// <summary>
        /// Communication starting (to come): physiocal device is sending line feedback (etc.)
        /// </summary>
        Connecting,
        /// <summary>
        /// Communication connecting and starting up in progress: Communication established,
        /// device-internal initialisation (e.g. startup of device data server), update procedures
        /// are currently running (status will automatically change to OK after a predefined time)
        /// </summary>
        StartingUp,
        /// <summary>
        /// Communication ok: Communication established, device initialisation ready,
        /// all (device-)internal processes running, beat to beat data coming in without errors
        /// </summary>
        Ok,
        /// <summary>
        /// Communication stopping (to come): device is currently executing power down
        /// </summary>
        ShuttingDown,
        /// <summary>
        /// Communication and device terminating in progress, device-internal closedown processes are currently running
        /// </summary>
        Disconnecting,
        /// <summary>
        /// An unspecific error has occurred (which may be too general to determine whether
        /// communication is still running etc.)
        /// </summary>
        Error = 100,

        /// <summary>
        /// No licence for the hardware (status of the hardware view's dummy row)
        /// </summary>
        NoLicense = 101
    }
}
