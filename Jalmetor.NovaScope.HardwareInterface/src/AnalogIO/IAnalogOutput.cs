namespace Jalmetor.NovaScope.HardwareInterface.AnalogIO
{
    using System;

    /// <summary>
    /// Interface representing a physical Analog Output.
    /// </summary>
    public interface IAnalogOutput : IAnalogSignal
    {
        /// <summary>
        /// Gets or sets the internal buffering delay.
        /// </summary>
        TimeSpan Delay { get; set; }

        /// <summary>
        /// Gets or sets source signal, this is the signal to map to this output.
        /// </summary>
        IHwSignal SourceSignal { get; set; }

        /// <summary>
        /// Send the uncalibrated voltage level in Volts to the DAC.
        ///  E.g. voltage when gain = 1.0; offset = 0.0.
        /// </summary>
        /// <param name="valueVolt">Voltage level in Volts.</param>
        void SendUncalibratedVoltageToDac(double valueVolt);

        /// <summary>
        /// Send the calibrated voltage level in Volts to the DAC.
        /// </summary>
        /// <param name="valueVolt">Voltage level in Volts.</param>
        void SendCalibratedVoltageToDac(double valueVolt);
    }
}
