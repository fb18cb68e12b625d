namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Available blood pressure levels.
    /// </summary>
    public enum EBloodPressureLevel
    {
        /// <summary>
        /// Nothing
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Finger
        /// </summary>
        Finger = 1,

        /// <summary>
        /// Brachial
        /// </summary>
        Brachial = 2,

        /// <summary>
        /// Aorta
        /// </summary>
        Aorta = 3
    }
}
