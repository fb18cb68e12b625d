using System.IO;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Constants;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     The user profiles: one folder per profile under the user profiles folder, each holding its
///     ProfileSettings.xml.
/// </summary>
public sealed class UserProfileManager
{
    private static readonly Lazy<UserProfileManager> LazyInstance = new(() => new UserProfileManager());

    private UserProfileManager()
    {
    }

    public static UserProfileManager Instance => LazyInstance.Value;

    /// <summary>
    ///     The folder of a profile.
    /// </summary>
    public string ProfilePath(string profileId) =>
        Path.Combine(FactorySettings.Instance.UserProfilesDirectory, profileId);

    /// <summary>
    ///     True when the profile has a settings file that reads as NOVAScope settings (or, when that
    ///     file is damaged, its backup does).
    /// </summary>
    public bool CheckProfile(string profileId)
    {
        if (!FileSystemHelper.IsValidDirectoryName(profileId))
        {
            return false;
        }

        var settingsFile = new RobustXmlFile(Path.Combine(ProfilePath(profileId), FileNames.ProfileSettings));
        return settingsFile.Read().Root?.Name.LocalName == "NovaScopeSettings";
    }

    public bool CheckActiveProfile() => CheckProfile(SettingsManager.Instance.ActiveProfileName);
}
