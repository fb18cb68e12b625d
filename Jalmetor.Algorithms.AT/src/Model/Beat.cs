namespace Jalmetor.Algorithms.AT.Model
{
    /// <summary>
    /// One heart beat: its value, its time and its classification.
    /// </summary>
    public class Beat
    {
        /// <summary>
        /// The beat value, e.g. the RR interval in ms, or the systolic pressure of the beat
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// The time of the beat in samples since the begin of the measurement (ms at 1000 Hz)
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// The beat classification; 1 is a normal beat
        /// </summary>
        public int Classification { get; set; }
    }
}
