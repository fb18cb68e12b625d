namespace Jalmetor.NovaScope.HardwareInterface
{
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Represents the event of the instrument.
    /// </summary>
    public class InstrumentEvent
    {
        /// <summary>
        /// Initializes a new instance of the InstrumentEvent class.
        /// </summary>
        /// <param name="type">Event type</param>
        /// <param name="eventTime">Time instance for the event</param>
        /// <param name="typeEventData">Additional event data based on event type</param>
        public InstrumentEvent(EInstrumentEventType type, double eventTime, object typeEventData)
        {
            // EventTypeData is untyped, so consumers must cast it according to EventType.
            this.EventType = type;
            this.EventTime = eventTime;
            this.EventTypeData = typeEventData;
        }

        /// <summary>
        /// Gets the time of the signal in milliseconds.
        /// </summary>
        public double EventTime { get; }

        /// <summary>
        /// Gets the system event type.
        /// </summary>
        public EInstrumentEventType EventType { get; }

        /// <summary>
        /// Gets the carry for event data based on type.
        /// </summary>
        public object EventTypeData { get; }
    }
}
