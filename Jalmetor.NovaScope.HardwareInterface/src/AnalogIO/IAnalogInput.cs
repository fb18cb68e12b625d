namespace Jalmetor.NovaScope.HardwareInterface.AnalogIO
{
    /// <summary>
    /// Interface representing a physical Analog Input.
    /// </summary>
    public interface IAnalogInput : IAnalogSignal
    {
        /// <summary>
        /// Gets or sets sample rate in Hz.
        /// </summary>
        int SampleFrequency { get; set; }

        /// <summary>
        /// Gets or sets short name for the signal.
        /// </summary>
        new string ShortName { get; set; }

        /// <summary>
        /// Gets or sets physical unit as a string (e.g. mmHg, l/min).
        /// </summary>
        new string Units { get; set; }

        /// <summary>
        /// Gets input current raw value.
        /// </summary>
        /// <returns>A raw value between <see cref="IHwSignal.MinValue"/> and <see cref="IHwSignal.MaxValue"/>.</returns>
        double ReadCurrentRawValue();

        /// <summary>
        /// Gets input current calibrated value.
        /// </summary>
        /// <returns>A fysical value between <see cref="IHwSignal.MinValue"/> and <see cref="IHwSignal.MaxValue"/>.</returns>
        double ReadCurrentCalibratedValue();
    }
}
