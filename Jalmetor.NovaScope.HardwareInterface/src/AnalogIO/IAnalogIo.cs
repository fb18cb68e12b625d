namespace Jalmetor.NovaScope.HardwareInterface.AnalogIO
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Interface representing the Analog IO device.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IAnalogIo : IHwDeviceFunctionality
    {
        /// <summary>
        /// Gets all analog outputs.
        /// </summary>
        Collection<IAnalogOutput> AnalogOutputs { get; }

        /// <summary>
        /// Gets all analog inputs.
        /// </summary>
        Collection<IAnalogInput> AnalogInputs { get; }
    }
}
