namespace Jalmetor.NovaScope.HardwareInterface
{
    using System;
    using System.Collections.ObjectModel;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
    using Jalmetor.NovaScope.HardwareInterface.ArmCuff;
    using Jalmetor.NovaScope.HardwareInterface.Ecg;
    using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
    using Jalmetor.NovaScope.HardwareInterface.NIBPM;
    using Jalmetor.NovaScope.HardwareInterface.Ohmeda;
    using Jalmetor.NovaScope.HardwareInterface.SpO2;

    /// <summary>
    /// Instrument interface. This is the wrapper for all group of components.
    /// </summary>
    public interface IInstrument
    {
        /// <summary>
        /// Gets the Nibpm functionality.
        /// </summary>
        INibpm Nibpm { get; }

        /// <summary>
        /// Gets the analog io functionality.
        /// </summary>
        IAnalogIo AnaIo { get; }

        /// <summary>
        /// Gets the ECG functionality.
        /// </summary>
        IEcg Ecg { get; }

        /// <summary>
        /// Gets the optical sensors functionality.
        /// </summary>
        ISpO2 SpO2 { get; }

        /// <summary>
        /// Gets the arm cuff functionality.
        /// </summary>
        IArmCuff ArmCuff { get; }

        /// <summary>
        /// Gets the Ohmeda functionality.
        /// </summary>
        IOhmeda Ohmeda { get; }

        /// <summary>
        /// Gets the expansion board functionality.
        /// </summary>
        IExpansionBoard ExpansionBoard { get; }

        /// <summary>
        /// Gets the non-specific status of the instrument.
        /// </summary>
        ECommunicateState CommunicateState { get; }

        /// <summary>
        /// Gets all available devices.
        /// </summary>
        ReadOnlyCollection<IHwDevice> Devices { get; }

        /// <summary>
        /// Instrument subscribes to this event to notify status changes.
        /// </summary>
        event EventHandler<EventArgs<InstrumentEvent>> InstrumentSignalEvent;

        /// <summary>
        /// Initialize all device.
        /// </summary>
        void InitializeAllDevices();

        /// <summary>
        /// Start all devices.
        /// </summary>
        void StartAllDevices();

        /// <summary>
        /// Stop all devices.
        /// </summary>
        void StopAllDevices();

        /// <summary>
        /// Connect with the instrument.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnect with the instrument.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Signal the device to shutdown.
        /// </summary>
        void DoPowerDown();

        /// <summary>
        /// Reset the instrument.
        /// </summary>
        void Reset();
    }
}
