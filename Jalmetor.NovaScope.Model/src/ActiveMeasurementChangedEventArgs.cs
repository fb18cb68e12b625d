/*
 * Carries the measurement that has just become active to event handlers; the constructor sets it
 * once, and it stays read-only outside the class.
 */
namespace Jalmetor.NovaScope.Model
{
    [Serializable]
    public class ActiveMeasurementChangedEventArgs : EventArgs
    {
        public ActiveMeasurementChangedEventArgs(Measurement activeMeasurement) => ActiveMeasurement = activeMeasurement;

        public Measurement ActiveMeasurement { get; private set; }
    }
}
