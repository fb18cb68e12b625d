namespace Jalmetor.NovaScope.HardwareInterface
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Interface represent a hardware device, the interface represent the *caller side* of the interface.
    /// </summary>
    public interface IHwDevice
    {
        /// <summary>
        /// Gets the name of device.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets access to the <see cref="IHwDeviceFunctionality"/>.
        /// </summary>
        IHwDeviceFunctionality IDeviceFunctionality { get; }

        /// <summary>
        /// Gets the output data from the device.
        /// </summary>
        ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw { get; }

        /// <summary>
        /// Gets the input data to the device.
        /// </summary>
        ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw { get; }
    }
}
