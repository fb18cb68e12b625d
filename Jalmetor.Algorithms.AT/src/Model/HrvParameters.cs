namespace Jalmetor.Algorithms.AT.Model
{
    /// <summary>
    /// The heart rate variability parameters of a series of beats
    /// </summary>
    public class HrvParameters
    {
        public HrvTimeDomain TimeDomain { get; } = new HrvTimeDomain();

        public HrvFrequencyDomain FrequencyDomain { get; } = new HrvFrequencyDomain();
    }

    /// <summary>
    /// Time domain parameters, in ms unless stated otherwise
    /// </summary>
    public class HrvTimeDomain
    {
        /// <summary>
        /// Standard deviation of the NN intervals
        /// </summary>
        public double SDNN { get; set; } = double.NaN;

        /// <summary>
        /// Root mean square of the successive differences
        /// </summary>
        public double RMSDD { get; set; } = double.NaN;

        /// <summary>
        /// Percentage of successive differences larger than 50 ms
        /// </summary>
        public double PNN50 { get; set; } = double.NaN;

        /// <summary>
        /// HRV triangular index: number of intervals divided by the height of the histogram (bins of 1/128 s)
        /// </summary>
        public double HRVI { get; set; } = double.NaN;
    }

    /// <summary>
    /// Frequency domain parameters: band powers in ms²
    /// </summary>
    public class HrvFrequencyDomain
    {
        /// <summary>
        /// Very low frequency power, 0.003 - 0.04 Hz
        /// </summary>
        public double VLF { get; set; } = double.NaN;

        /// <summary>
        /// Low frequency power, 0.04 - 0.15 Hz
        /// </summary>
        public double LF { get; set; } = double.NaN;

        /// <summary>
        /// High frequency power, 0.15 - 0.4 Hz
        /// </summary>
        public double HF { get; set; } = double.NaN;

        public double LFHFRatio { get; set; } = double.NaN;
    }
}
