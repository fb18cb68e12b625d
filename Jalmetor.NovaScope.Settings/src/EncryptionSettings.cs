/*
 * Holds a password and the last used container path as one settings entry, and keeps the password
 * only in encrypted form in hashedPassword. SetPassword encrypts through the private Password
 * setter, then reads the value back through the getter and keeps it only if it decrypts to the
 * same text. CreateSettingsNode writes both values as child elements, and ParseSettingsNode reads
 * them back by the same element names. ParseSettingsNode and the public setters change values only
 * when CheckEditable allows it.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

public sealed class EncryptionSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Key passed to every Encrypt and Decrypt call in this class, so one value is shared by all
    /// instances.
    /// </summary>
    private static readonly string EncryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";

    private const string HashedPasswordXElementName = "HashedPassword";

    private const string LastUsedContainerPathXElementName = "LastUsedContainerPath";

    private string hashedPassword = string.Empty;

    private string lastUsedContainerPath = string.Empty;

    public EncryptionSettings(string            name, ESettingsType settingType, bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps)
    {
    }

    public EncryptionSettings(EncryptionSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) =>
         CopyFrom(other);

    /// <summary>
    /// Gives plaintext by decrypting the stored value each time it is read. The private setter
    /// writes the field directly, so CheckEditable does not hold it back.
    /// </summary>
    public string Password
    {
        get => HashedPassword.Decrypt(EncryptionPassword);
        private set => hashedPassword = value.Encrypt(EncryptionPassword);
    }

    public string HashedPassword
    {
        get => hashedPassword;
        set
        {
            if (CheckEditable())
            {
                hashedPassword = value;
            }
        }
    }

    public string LastUsedContainerPath
    {
        get => lastUsedContainerPath;
        set
        {
            if (CheckEditable())
            {
                lastUsedContainerPath = value;
            }
        }
    }

    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        var settingsRoot = new XElement(Name);

        // The PropertyNames member names equal the XElementName constants, so ParseSettingsNode
        // finds the elements written here.
        settingsRoot.Add(new XElement(PropertyNames.HashedPassword.ToString(), HashedPassword));

        settingsRoot.Add(new XElement(PropertyNames.LastUsedContainerPath.ToString(), LastUsedContainerPath));

        return settingsRoot;
    }

    public void ParseSettingsNode(XElement settingsRootNode)
    {
        if (CheckEditable())
        {
            var settingsNode = settingsRootNode.Element(GetType().Name);

            if (settingsNode != null)
            {
                // Element returns null when the child is missing, so the ParseString helper is
                // called on a possibly null element.
                HashedPassword = settingsNode.Element(HashedPasswordXElementName)
                    .ParseString(string.Empty);

                LastUsedContainerPath = settingsNode.Element(LastUsedContainerPathXElementName)
                    .ParseString(string.Empty);
            }
        }
    }

    public bool SetPassword(string password)
    {
        // Kept so that a value which fails the round trip can be put back.
        var oldHashedPassword = hashedPassword;

        Password = password;

        // This is a round-trip check, because the getter decrypts what was just stored. For
        // example, storing "abc" succeeds only if decrypting its encrypted form gives "abc" again.
        if (password.Equals(Password))
        {
            return true;
        }

        // Restores the field directly, so the earlier password stays in place when false is
        // returned.
        hashedPassword = oldHashedPassword;

        Logger.Error("Unable to store password; could not decrypt its encrypted value.");

        return false;
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not EncryptionSettings otherAsEncryptionSettings)
        {
            Logger.Error($"{nameof(EncryptionSettings)}.{nameof(CopyFrom)}: settingsToCopy was not {nameof(EncryptionSettings)}");
            throw new ArgumentException($"{nameof(EncryptionSettings)} was not {nameof(EncryptionSettings)}");
        }

        // Base state is copied before the two values. Those two go through the public setters, so
        // they depend on CheckEditable.
        base.CopyFrom(settingsToCopy);

        HashedPassword = otherAsEncryptionSettings.HashedPassword;

        LastUsedContainerPath = otherAsEncryptionSettings.LastUsedContainerPath;
    }

    private enum PropertyNames
    {
        HashedPassword,

        LastUsedContainerPath
    }
}
