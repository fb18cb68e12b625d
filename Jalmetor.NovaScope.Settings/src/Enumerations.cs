/*
 * Defines unit choices for age, height and weight, result codes for profile handling, and an
 * interface that exposes a setting with a change flag and an Update method.
 */
namespace Jalmetor.NovaScope.Settings
{
    public enum EAgeUnit
    {
        Years,
        Months,
    }

    public enum EHeightUnit
    {
        Centimeters,
        Inches,
    }

    public enum EProfileHandlingResult
    {
        Valid,
        EmptyProfileName,
        InvalidProfileName,
        ProfileAlreadyPresent,
        SourceProfileNotPresent,
        /// <summary>
        /// Unknown is pinned at 99, apart from the others, which run from 0 to 4.
        /// </summary>
        Unknown = 99,
    }

    public enum EWeightUnit
    {
        Kilograms,
        Pounds,
    }

    public interface ISettingReference
    {
        bool IsChanged { get; }

        SettingsBase SettingAsBase { get; }

        void Update();
    }
}
