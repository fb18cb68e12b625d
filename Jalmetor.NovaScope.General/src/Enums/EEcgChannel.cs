namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines ECG channels
    /// </summary>
    public enum EEcgChannel
    {
        /// <summary>
        /// All channels
        /// </summary>
        All = 0,

        /// <summary>
        /// ECG channel 1
        /// </summary>
        Ecg1 = 1,

        /// <summary>
        /// ECG channel 2
        /// </summary>
        Ecg2 = 2,

        /// <summary>
        /// ECG channel 3
        /// </summary>
        Ecg3 = 3
    }
}
