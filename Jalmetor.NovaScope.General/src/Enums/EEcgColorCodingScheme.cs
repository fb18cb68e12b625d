namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// ECG color coding schemes.
    /// </summary>
    public enum EEcgColorCodingScheme
    {
        /// <summary>
        /// IEC 601-2-25
        /// </summary>
        IEC = 0,

        /// <summary>
        /// AHA
        /// </summary>
        AHA
    }
}
