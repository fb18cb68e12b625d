namespace Jalmetor.NovaScope.HardwareInterface
{
    using System;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Interface represent the hardware group interface.
    /// </summary>
    public interface IHardware
    {
        /// <summary>
        /// Gets access to the Instrument functionality.
        /// </summary>
        IInstrument Instrument { get; }

        /// <summary>
        /// Gets current non-specific instrument communication state.
        /// </summary>
        ECommunicateState CommunicateState { get; }

        /// <summary>
        /// Handles the hardware system signal events.
        /// </summary>
        event EventHandler<EventArgs<InstrumentEvent>> HardwareSignalEvent;

        /// <summary>
        /// Connect with the instrument.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnect with the instrument.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Gracefully shutdown the device.
        /// </summary>
        void DoPowerDown();
    }
}
