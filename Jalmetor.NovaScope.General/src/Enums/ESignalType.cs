namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines whether the signal is a trend or a waveform.
    /// </summary>
    public enum ESignalType
    {
        /// <summary>
        /// It is not defined wheter it is a trend or a waveform.
        /// </summary>
        Unknown,

        /// <summary>
        /// The signal is a trend.
        /// </summary>
        Trend,

        /// <summary>
        /// The signal is a waveform.
        /// </summary>
        Waveform
    }
}
