namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface to the expansion board functionality.
    /// </summary>
    public interface IExpansionBoard : IHwDeviceFunctionality
    {
        /// <summary>
        /// Gets the system info.
        /// </summary>
        SystemInfo SystemInfo { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [shutdown request].
        /// True for shutdown request from the ExpansionBoard is enable
        /// False for shutdown request from the ExpansionBoard is not enable.
        /// </summary>
        bool ShutdownRequest { get; set; }

        /// <summary>
        /// Gets a value indicating whether the watchdog is enabled.
        /// The watchdog is enabled when serial number has been set.
        /// </summary>
        bool IsWatchdogEnabled { get; }

        /// <summary>
        /// Sound the speaker alert tune.
        /// </summary>
        /// <param name="tune">Represent the index of the alert tune.</param>
        /// <param name="priority">Represent the alert priority.</param>
        /// <param name="continues">True when alert must be continues, to stop an alert call this method with the same tune, priority and continues false.</param>
        void SoundSpeakerAlert(ESpeakerAlertTune tune, ESpeakerAlertPriority priority, bool continues);

        /// <summary>
        /// Set speaker volume percentage.
        /// </summary>
        /// <param name="volumePercentage">The speaker volume level in percentage relative to maximum volume (100%).</param>
        void SetSpeakerVolume(int volumePercentage);

        /// <summary>
        /// Notify measurement status.
        /// </summary>
        /// <param name="status">Measurement status.</param>
        void NotifyMeasurementStatus(EMeasurementStatus status);
    }
}
