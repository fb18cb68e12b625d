namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines application states.
    /// </summary>
    public enum EApplicationState
    {
        /// <summary>
        /// HwDetection
        /// </summary>
        HwDetection,

        /// <summary>
        /// HwUpdating
        /// </summary>
        HwUpdating,

        /// <summary>
        /// Idle
        /// </summary>
        Idle,

        /// <summary>
        /// Live
        /// </summary>
        Live,

        /// <summary>
        /// Recording
        /// </summary>
        Recording,

        /// <summary>
        /// Review
        /// </summary>
        Review,
    }
}
