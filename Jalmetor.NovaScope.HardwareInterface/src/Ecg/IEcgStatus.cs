namespace Jalmetor.NovaScope.HardwareInterface.Ecg
{
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface representing a ecg status.
    /// </summary>
    public interface IEcgStatus : IHwStatus
    {
        /// <summary>
        /// Gets the electrodes which are connected. A set (high) bit means the electrode is connected and vice versa.
        /// </summary>
        EEcgElectrodes ConnectedElectrodes { get; }

        /// <summary>
        /// Gets the missing electrodes. A set (high) bit means the electrode is faulty and vice versa.
        /// </summary>
        EEcgElectrodes MissingElectrodes { get; }

        /// <summary>
        /// Gets a value indicating whether pacemaker is detected.
        /// </summary>
        bool PacemakerDetected { get; }
    }
}
