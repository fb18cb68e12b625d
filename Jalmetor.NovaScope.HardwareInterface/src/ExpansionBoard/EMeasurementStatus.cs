namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Enum for defining the variables of the measurement state.
    /// </summary>
    public enum EMeasurementStatus
    {
        /// <summary>
        /// State Idle, this is used when an measurement is not active or when an measurement is stopped.
        /// </summary>
        Idle,

        /// <summary>
        /// State Starting, this is used when an measurement is requested to start.
        /// </summary>
        Starting,

        /// <summary>
        /// State ReStarting, this is used when starting a measurement while a measurement is running.
        /// </summary>
        ReStarting,

        /// <summary>
        /// State Running, this is used when an measurement is when an measurement is running.
        /// </summary>
        Running,

        /// <summary>
        /// State Stopping, this is used when an measurement is requested to stop.
        /// </summary>
        Stopping,

        /// <summary>
        /// State Pause, this is used when an measurement is requested to go to pause.
        /// </summary>
        Pause,

        /// <summary>
        /// State ResumePause, this is used when an measurement is requested to exit from pause and resume its running activity.
        /// </summary>
        ResumePause,

        /// <summary>
        /// State StartStopping, this is used when a start request have been received while stopping.
        /// </summary>
        StartStopping,

        /// <summary>
        /// State StartIdle, this is used when a start request have been received while idle.
        /// </summary>
        StartIdle,
    }
}
