namespace Jalmetor.NovaScope.HardwareInterface.Ecg
{
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface representing an ecg object.
    /// </summary>
    public interface IEcg : IHwDeviceFunctionality
    {
        /// <summary>
        /// Gets or sets the mode for monitoring the basic bandwidth of the ECG signal.
        /// </summary>
        EBasicBandwidthMode BasicBandwidthMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pacemaker detection is enabled.
        /// </summary>
        bool PacemakerDetectionEnable { get; set; }

        /// <summary>
        /// Gets a value indicating whether a pacemaker is detected.
        /// </summary>
        bool PacemakerDetected { get; }

        /// <summary>
        /// Gets the ECG cable type.
        /// </summary>
        EEcgCable ConnectedCable { get; }

        /// <summary>
        /// Gets the available channels for the connected ECG cable.
        /// </summary>
        EEcgChannels ChannelSelection { get; }

        /// <summary>
        /// Gets or sets the selected line frequency filter to block or pass a certain frequency range.
        /// This type of filter is only working for the R-wave detection in a monitoring situation.
        /// </summary>
        EEcgLineFrequencyFilter LineFrequencyFilter { get; set; }

        /// <summary>
        /// Gets or sets the amplifier gain setting of the ECG input.
        /// </summary>
        EEcgAmplificationStage AmplificationStage { get; set; }

        /// <summary>
        /// Scans the ecg leads.
        /// </summary>
        void ScanElectrodes();
    }
}
