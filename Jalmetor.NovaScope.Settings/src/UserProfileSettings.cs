/*
 * Holds two profile names, the active and the previous one, and moves them between these fields
 * and an XML element named after the setting, which carries them as two attributes. The property
 * setters and ParseSettingsNode change values only when CheckEditable allows it.
 * CreateSettingsNode writes only for a matching settings type. CopyFrom, which the copy
 * constructor also uses, assigns the fields directly.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Constants;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     The user profile in use, stored in the instrument settings: the profile settings are read
///     from that profile's folder. The previous name lets a measurement review return to it.
/// </summary>
public sealed class UserProfileSettings : SettingsBase, ISettings
{
    private const string ActiveProfileNameXAttributeName = "ActiveProfileName";
    private const string PreviousProfileNameXAttributeName = "PreviousProfileName";

    /// <summary>
    /// Both names start as the default profile, so a setting that was never parsed still names a
    /// profile folder.
    /// </summary>
    private string activeProfileName = DirectoryNames.DefaultProfile;
    private string previousProfileName = DirectoryNames.DefaultProfile;

    public UserProfileSettings(
        string name,
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps)
    {
    }

    public UserProfileSettings(UserProfileSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) =>
        CopyFrom(other);

    public string ActiveProfileName
    {
        get => activeProfileName;
        set
        {
            // A write that CheckEditable refuses is dropped silently; no exception tells the
            // caller.
            if (CheckEditable())
            {
                activeProfileName = value;
            }
        }
    }

    public string PreviousProfileName
    {
        get => previousProfileName;
        set
        {
            if (CheckEditable())
            {
                previousProfileName = value;
            }
        }
    }

    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? result = null;

        // Any other requested settings type yields null, so this setting adds nothing to that
        // store.
        if (SettingType == settingsToStore)
        {
            result = new(Name);
            result.Add(new XAttribute(ActiveProfileNameXAttributeName, ActiveProfileName));
            result.Add(new XAttribute(PreviousProfileNameXAttributeName, PreviousProfileName));
        }

        return result;
    }

    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        if (CheckEditable())
        {
            // The child element named after this setting is looked up. A null root or a missing
            // child leaves both names as they were.
            settingsRootNode = settingsRootNode?.Element(Name);
            if (settingsRootNode != null)
            {
                ActiveProfileName = settingsRootNode.Attribute(ActiveProfileNameXAttributeName).ParseString(DirectoryNames.DefaultProfile);
                // The fallback here is the active name just read, not the default profile. A node
                // with only ActiveProfileName="Lab" therefore gives "Lab" for both names.
                PreviousProfileName = settingsRootNode.Attribute(PreviousProfileNameXAttributeName).ParseString(ActiveProfileName);
            }
        }
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        // A wrong type is logged before the ArgumentException is thrown.
        if (settingsToCopy is not UserProfileSettings settingsCast)
        {
            Logging.Logger.Error("UserProfileSettings.CopyFrom: settingsToCopy was not UserProfileSettings");
            throw new ArgumentException("UserProfileSettings was not UserProfileSettings");
        }

        // The fields are assigned directly rather than through the setters, so the copy is not
        // subject to CheckEditable.
        base.CopyFrom(settingsToCopy);

        activeProfileName = settingsCast.activeProfileName;
        previousProfileName = settingsCast.previousProfileName;
    }
}
