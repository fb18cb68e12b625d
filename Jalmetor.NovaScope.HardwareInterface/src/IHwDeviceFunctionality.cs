namespace Jalmetor.NovaScope.HardwareInterface
{
    using System;
    using System.Collections.ObjectModel;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface represent a hardware device, the interface represent the *called side* of the interface.
    /// </summary>
    public interface IHwDeviceFunctionality : IDisposable
    {
        /// <summary>
        /// Gets the signal source identifier which represent the type of device represented by this interface.
        /// </summary>
        ESignalSourceIdentifier DeviceType { get; }

        /// <summary>
        /// Gets status of the device.
        /// </summary>
        IHwStatusList StatusList { get; }

        /// <summary>
        /// Gets the hardware device communication state.
        /// </summary>
        EHwCommunicationStatus CommunicationStatus { get; }

        /// <summary>
        /// Gets a value indicating whether device is enabled and present.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets the output data from the device.
        /// </summary>
        ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw { get; }

        /// <summary>
        /// Gets the input data to the device.
        /// </summary>
        ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw { get; }

        /// <summary>
        /// Gets or sets the local HwTimeConverter reference which is a representation of the same
        /// reference time already known by the HwComm.
        /// </summary>
        IHwTimeConverter? HwTimeConverter { get; set; }

        /// <summary>
        /// Device subscribes to this event to notify status changes.
        /// </summary>
        event EventHandler<EventArgs<InstrumentEvent>>? HwDeviceSignalEvent;

        /// <summary>
        /// Checks to see if the device should do things deemed necessary when Starting up.
        /// </summary>
        /// <returns>If the device should do start up actions.</returns>
        bool StartingUp();

        /// <summary>
        /// Checks to see if the device should do things deemed necessary when Stopping.
        /// </summary>
        /// <returns>If the device should do stopping actions.</returns>
        bool ShuttingDown();

        /// <summary>
        /// Checks to see if the device should do things deemed necessary in run state.
        /// </summary>
        /// <returns>If the device should do running actions.</returns>
        bool Run();

        /// <summary>
        /// Initialize the device.
        /// </summary>
        void InitializeDevice();

        /// <summary>
        /// Send, if needed, some messages to start this device.
        /// </summary>
        void StartDevice();

        /// <summary>
        /// Notify the device that the settings has been updated.
        /// </summary>
        void UpdateSettings();

        /// <summary>
        /// Send, if needed, messages to stop this device.
        /// </summary>
        void StopDevice();

        /// <summary>
        /// Clear the device error.
        /// </summary>
        void ClearError();
    }
}
