/*
 * Holds one enum value as a setting. It starts at the constructor's default and changes through
 * Value only while CheckEditable allows it; the copy constructor and CopyFrom take the base state
 * and the value from a setting of the same T.
 */
using System.Collections.ObjectModel;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     A setting that holds one value of an enumeration.
/// </summary>
public class SettingsValueEnum<T> : SettingsBase
    where T : struct, Enum
{
    private T actualValue;

    public SettingsValueEnum(T defaultValue, string name, ESettingsType settingsType, bool profileSpecific, Collection<EApplication>? supportedApps)
        : base(name, settingsType, profileSpecific, supportedApps)
    {
        actualValue = defaultValue;
    }

    public SettingsValueEnum(SettingsValueEnum<T> other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        CopyFrom(other);
    }

    public T Value
    {
        get => actualValue;
        set
        {
            // When CheckEditable returns false, the assignment is dropped without notice and the
            // old value stays.
            if (CheckEditable())
            {
                actualValue = value;
            }
        }
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        // A setting of any other type, including one with another enum T, is logged and rejected
        // before anything is copied.
        if (settingsToCopy is not SettingsValueEnum<T> other)
        {
            Logging.Logger.Error("SettingsValueEnum.CopyFrom: settingsToCopy was not SettingsValueEnum");
            throw new ArgumentException("SettingsValueEnum was not SettingsValueEnum");
        }

        base.CopyFrom(settingsToCopy);
        // This writes the field rather than Value, so the copy is made even when CheckEditable
        // would refuse an edit.
        actualValue = other.actualValue;
    }
}
