namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// ECG cable type which can be used with different number of electrodes
    /// </summary>
    public enum EEcgCable
    {
        /// <summary>
        /// No ECG cable is connected.
        /// </summary>
        None = 0,

        /// <summary>
        /// This cable can be used with 3 electrodes.
        /// </summary>
        ThreeLeads = 3,

        /// <summary>
        /// This cable can be used with 5 electrodes.
        /// </summary>
        FiveLeads = 5,

        /// <summary>
        /// This cable is used with 6 electrodes: I, II, III, C1, C2 and C3.
        /// </summary>
        SixLeads = 6,

        /// <summary>
        /// This cable can be used with 12 electrodes.
        /// </summary>
        TwelveLeads = 12
    }
}
