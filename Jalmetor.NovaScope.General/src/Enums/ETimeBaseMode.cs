namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// States of timebase
    /// </summary>
    public enum ETimeBaseMode
    {
        /// <summary>
        /// Live mode
        /// </summary>
        Live = 0,

        /// <summary>
        /// Playback mode
        /// </summary>
        Playback,

        /// <summary>
        /// Review mode
        /// </summary>
        Review,
    }
}
