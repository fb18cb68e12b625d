namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Gender of the subject.
    /// </summary>
    public enum EGender
    {
        /// <summary>
        /// The gender of the subject is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The subject is male.
        /// </summary>
        Male = 1,

        /// <summary>
        /// The subject is female.
        /// </summary>
        Female = 2
    }
}
