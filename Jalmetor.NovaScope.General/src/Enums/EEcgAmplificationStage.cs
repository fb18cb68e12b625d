namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines the available amplification stages for ECG.
    /// </summary>
    public enum EEcgAmplificationStage
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Stage 1
        /// </summary>
        Stage1 = '0', // 48

        /// <summary>
        /// Stage 2
        /// </summary>
        Stage2 = '1', // 49

        /// <summary>
        /// Stage 3
        /// </summary>
        Stage3 = '2', // 50

        /// <summary>
        /// Stage 4
        /// </summary>
        Stage4 = '3', // 51
    }
}
