// ReSharper disable InconsistentNaming
namespace Jalmetor.Algorithms.ModelFlow
{
    /// <summary>
    /// Enum representing the genders.
    /// </summary>
    public enum EGender
    {
        /// <summary>Undefined</summary>
        Unspecified = 0,

        /// <summary>Male</summary>
        Male = 1,

        /// <summary>Female</summary>
        Female = 2
    };

    /// <summary>
    /// This enum represents all recognized pressureTypes. Resuse this list in any future
    /// implementation.
    /// </summary>
    public enum EPressureType
    {
        /// <summary>An intracatheter aortic pressure</summary>
        Aorta = 0,

        /// <summary>A noninvasive (continuous) pressure of the upper arm</summary>
        Brachial = 1,

        /// <summary>A noninvasive (continuous) pressure of the wrist</summary>
        Radial = 2,

        /// <summary>A noninvasive (continuous) pressure of the finger that is transformed to a brachial pressure</summary>
        Finger = 3
    };
    
    // Each call has a return value, which is an enum type
    internal enum EResult: int
    {
        /// <summary>
        /// Values from the native library; the first two are single bits, but 3 equals both bits
        /// together, so this is not a pure flag set.
        /// </summary>
        ResultOk = 0,
        ResultNullPointer = (1 << 0),
        ResultParameOutOfRange = (1 << 1),
        ResultNotAllowed = 3
    }
}
