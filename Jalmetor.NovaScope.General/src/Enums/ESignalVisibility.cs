using System;

namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This is a bit field to specify where a signal can appear.
    /// </summary>
    [Flags]
    public enum ESignalVisibility
    {
        /// <summary>
        /// This signal is shown nowhere.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// The display in the live view is restricted to live mode only.
        /// </summary>
        Live = 0x01,

        /// <summary>
        /// The display in the playback view is restricted to review mode only.
        /// </summary>
        Review = Live << 1,

        /// <summary>
        /// The visibility of the signal is independet of the status of the measurement.
        /// </summary>
        Always = Live | Review
    }
}
