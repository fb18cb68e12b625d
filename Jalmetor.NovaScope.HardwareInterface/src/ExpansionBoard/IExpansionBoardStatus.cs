namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Interface representing a expansion board status object.
    /// </summary>
    public interface IExpansionBoardStatus : IHwStatus
    {
        /// <summary>
        /// Gets main loop time.
        /// </summary>
        int MainLoopTime { get; }

        /// <summary>
        /// Gets CPU load in percent.
        /// </summary>
        int CpuLoad { get; }

        /// <summary>
        /// Gets CPU temperature [°C] from the CPU.
        /// </summary>
        byte Temperature { get; }

        /// <summary>
        /// Gets a value indicating whether the CPU is overloaded.
        /// </summary>
        bool CpuOverload { get; }

        /// <summary>
        /// Gets a value indicating whether the Fan is activated.
        /// </summary>
        bool FanActive { get; }

        /// <summary>
        /// Gets a value indicating whether the Fan has an error.
        /// </summary>
        bool FanError { get; }

        /// <summary>
        /// Gets a value indicating whether a heartbeat timeout has occurred.
        /// </summary>
        bool HeartbeatTimeout { get; }
    }
}
