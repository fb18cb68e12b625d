namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Enum defining the alert priorities for the speaker alert.
    /// </summary>
    public enum ESpeakerAlertPriority
    {
        /// <summary>
        /// High follows the IEC 60601-1-8 specification, use the title IEC 60601-1-8 in the context search of your favourite product search engine.
        /// </summary>
        High,

        /// <summary>
        /// Medium follows the IEC 60601-1-8 specification, use the title IEC 60601-1-8 in the context search of your favourite product search engine.
        /// </summary>
        Medium,

        /// <summary>
        /// Low follows the IEC 60601-1-8 specification, use the title IEC 60601-1-8 in the context search of your favourite product search engine.
        /// </summary>
        Low,

        /// <summary>
        /// Test is used when the speaker performs a system test.
        /// </summary>
        Test
    }
}
