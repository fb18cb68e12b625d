namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines sides left and right as well as unknown.
    /// </summary>
    public enum ESide
    {
        /// <summary>
        /// The state of being Unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// Left side of the body: Most left, referring to the subject.
        /// </summary>
        Left,

        /// <summary>
        /// Right side of the body: most right, referring to the subject.
        /// </summary>
        Right
    }
}
