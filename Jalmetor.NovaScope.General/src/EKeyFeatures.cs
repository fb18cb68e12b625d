using System;

namespace Jalmetor.NovaScope.General
{
    /// <summary>
    /// Marker names for different beat-to-beat measurement keys.
    /// </summary>
    /// <remarks>
    /// The values of the names CONFLICT with order of NIBPMHW_KEY_FEATURE::NIBPMHW_KEY_FEATURE_COUNT members!
    /// </remarks>
    [Flags]
    public enum EKeyFeatures
    {
        /// <summary>
        /// Key features are unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Key that does not contain any features.
        /// </summary>
        None = 0,

        /// <summary>
        /// Unknown absolute feature.
        /// </summary>
        Maintenance = 1 << 0,

        /// <summary>
        /// Production version key.
        /// </summary>
        Production = 1 << 3,

        /// <summary>
        /// Test version key.
        /// </summary>
        Test = 1 << 4,

        /// <summary>
        /// UnHorm available feature.
        /// </summary>
        UnHormAvailable = 1 << 5
    };
}
