namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Interface for parameters with name that is localizable into another language.
    /// </summary>
    public enum ELocalizableFactorySetting
    {
        /// <summary>
        /// Name of the parameter without units and description to be used as groupname in XAML.
        /// </summary>
        GroupName,

        /// <summary>
        /// Short name  without unit and description of the parameter, like SYS.
        /// </summary>
        ShortName,

        /// <summary>
        /// Full name without unit and description of the parameter, like Systolic.
        /// </summary>
        FullName
    }
}
