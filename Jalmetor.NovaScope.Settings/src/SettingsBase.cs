using System.Collections.ObjectModel;
using System.ComponentModel;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.Properties;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     Contains basic information that all settings objects have
/// </summary>
public abstract class SettingsBase : INotifyPropertyChanged
{
    /// <summary>
    /// Tracks edits to this object only; sub-settings are checked through reflection in HasChanges.
    /// </summary>
    private bool hasChanges;

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsBase" /> class.
    /// </summary>
    /// <param name="name">The name that will identify the settings</param>
    /// <param name="settingType">The setting type the setting will use to load/save</param>
    /// <param name="profileSpecific">True if the settings is profile specific, false if it is user specific</param>
    /// <param name="supportedApps">The app(s) that are supported by this setting</param>
    protected SettingsBase(
        string name,
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps)
    {
        IsProfileSpecific = profileSpecific;
        SupportedApplications = supportedApps;
        Name = name;
        SettingType = settingType;

        // New settings start editable and unchanged; MakeReadOnly can lock them, and nothing shown
        // unlocks them again.
        IsEditable = true;
        hasChanges = false;
    }

    /// <summary>
    ///     This is raised when a property within this object gets a new value.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    /// <summary>
    ///     Gets the name that identifies the setting
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    ///     Gets a value indicating in which setting type the setting is stored
    /// </summary>
    public ESettingsType SettingType { get; }

    /// <summary>
    ///     Gets a value indicating whether the setting is profile specific
    /// </summary>
    public bool IsProfileSpecific { get; private set; }

    /// <summary>
    ///     Gets the supported applications
    /// </summary>
    public Collection<EApplication> SupportedApplications { get; }

    /// <summary>
    ///     Gets a value indicating whether the settings is application specific
    /// </summary>
    public bool IsApplicationSpecific => SupportedApplications is not null && SupportedApplications.Count > 0;

    /// <summary>
    ///     Gets a value indicating whether the settings can be edited
    /// </summary>
    public bool IsEditable { get; private set; }

    /// <summary>
    ///     Gets a value indicating whether the settings, and it's sub-settings have been changed
    /// </summary>
    public virtual bool HasChanges
    {
        get
        {
            var result = hasChanges;
            // Reflection over public properties makes nested settings count without each subclass
            // listing them; a null property value is skipped.
            foreach (var property in GetType().GetProperties())
            {
                if (property.PropertyType.IsSubclassOf(typeof(SettingsBase)))
                {
                    if (property.GetValue(this, null) is SettingsBase setting)
                    {
                        result = result || setting.HasChanges;
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    ///     Test if one of the supported applications is equal to <paramref name="app" />
    /// </summary>
    /// <param name="app">The application to test</param>
    /// <returns>true if the application is supported, else false</returns>
    public bool IsApplicationSupported(EApplication app) => SupportedApplications.Contains(app);

    /// <summary>
    ///     Test if the <see cref="SettingType" /> is of the <paramref name="settingType" />
    /// </summary>
    /// <param name="settingType">The settings type to test</param>
    /// <returns>true if the setting type is equal to <paramref name="settingType" />, false if not equal</returns>
    public bool IsSettingType(ESettingsType settingType) => (settingType & SettingType) > 0;

    /// <summary>
    ///     Recursively makes the settings and its sub-settings read-only
    /// </summary>
    public virtual void MakeReadOnly()
    {
        // This object is locked before its children are walked.
        SetIsEditableFalse();

        foreach (var property in GetType().GetProperties())
        {
            if (property.PropertyType.IsSubclassOf(typeof(SettingsBase)))
            {
                if (property.GetValue(this, null) is SettingsBase setting)
                {
                    // Recursion follows the public properties, so a property that refers back to
                    // an ancestor would recurse without end.
                    setting.MakeReadOnly();
                }
            }
        }
    }

    /// <summary>
    ///     Shallow copies the settings from <paramref name="settingsToCopy" />
    /// </summary>
    /// <param name="settingsToCopy">The settings to copy from</param>
    /// <exception cref="ArgumentException">Thrown if the setting to copy is not of the same type as this</exception>
    public virtual void CopyFrom(SettingsBase settingsToCopy) => hasChanges = false;

    /// <summary>
    ///     Sets <see cref="IsEditable" /> to false
    /// </summary>
    protected void SetIsEditableFalse() => IsEditable = false;

    /// <summary>
    ///     Checks if the setting is editable
    /// </summary>
    protected bool CheckEditable()
    {
        if (IsEditable)
        {
            // Any successful edit check counts as a change, even when the value written equals the
            // old one.
            hasChanges = true;
            return true;
        }

        return false;
    }

    /// <summary>
    ///     Invokes the event <see cref="PropertyChanged" />
    /// </summary>
    /// <param name="propertyName">The property name that has changed</param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName) =>
        this.PropertyChanged?.Invoke(this, new(propertyName));
}
