namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines the available types of arm cuffs. 
    /// </summary>
    public enum EArmCuff
    {
        /// <summary>
        /// NIBPM
        /// </summary>
        NIBScan,

        // Advantage
        AdvantageAP
    }
}
