using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;

// ReSharper disable once CheckNamespace

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     The settings for the port configuration
/// </summary>
public class PortConfigurationSettings : SettingsBase, ISettings
{
    /// <summary>
    /// These element names are the on-disk XML contract; renaming one makes previously saved port
    /// settings load as defaults.
    /// </summary>
    private const string ExpansionBoardXNodeName = "ExpansionBoard";
    private const string OhmedaXNodeName = "Ohmeda";
    private const string ArmCuffXNodeName = "ArmCuff";

    /// <summary>
    ///     Initialises a new instance of the <see cref="PortConfigurationSettings" /> class.
    /// </summary>
    /// <param name="name">The name that will identify the settings</param>
    /// <param name="settingType">The setting type the setting will use to load/save</param>
    /// <param name="profileSpecific">True if the settings is profile specific, false if it is user specific</param>
    /// <param name="supportedApps">The app(s) that are supported by this setting</param>
    public PortConfigurationSettings(
        string name,
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps) { }

    /// <summary>
    ///     Initialises a new instance of the <see cref="PortConfigurationSettings" /> class.
    /// </summary>
    /// <param name="other">The settings to copy from</param>
    public PortConfigurationSettings(PortConfigurationSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) =>
        CopyFrom(other);

    /// <summary>
    ///     Gets the port configuration for the expansion board
    /// </summary>
    public PortConfig ExpansionBoardPortConfig { get; private set; } = new();

    /// <summary>
    ///     Gets the port configuration for the Ohmeda device
    /// </summary>
    public PortConfig OhmedaPortConfig { get; private set; } = new();

    /// <summary>
    ///     Gets the port configuration for the arm cuff
    /// </summary>
    public PortConfig ArmCuffPortConfig { get; private set; } = new();

    /// <summary>
    ///     Creates a settings node, that is an <see cref="XElement" />
    /// </summary>
    /// <param name="settingsToStore">Defines that setting to store</param>
    /// <returns>The created <see cref="XElement" />, or null on failure</returns>
    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? result = null;

        // Only the settings whose type matches the requested store are written; any other type
        // yields null so the caller can skip this object.
        if (SettingType == settingsToStore)
        {
            result = new(Name);
            // Child order follows the three configs, but parsing looks each one up by name, so
            // order is not relied on when loading.
            result.Add(ExpansionBoardPortConfig.CreateSettingsNode(ExpansionBoardXNodeName));
            result.Add(OhmedaPortConfig.CreateSettingsNode(OhmedaXNodeName));
            result.Add(ArmCuffPortConfig.CreateSettingsNode(ArmCuffXNodeName));
        }

        return result;
    }

    /// <summary>
    ///     Parses the settings from the setting root node
    /// </summary>
    /// <param name="settingsRootNode">The root node that contains the specific settings node</param>
    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        // CheckEditable also marks the object as changed, so a successful parse leaves HasChanges
        // true; a read-only object ignores the load.
        if (CheckEditable())
        {
            // The root holds many settings; only the element named after this setting is used. A
            // missing element leaves all three configs unchanged.
            settingsRootNode = settingsRootNode?.Element(Name);
            if (settingsRootNode != null)
            {
                var expansionBoardConfigNode = settingsRootNode.Element(ExpansionBoardXNodeName);
                // The child element may be null when absent from the file;
                // PortConfig.ParseSettingsNode receives it as is.
                ExpansionBoardPortConfig.ParseSettingsNode(expansionBoardConfigNode);

                var ohmedaConfigNode = settingsRootNode.Element(OhmedaXNodeName);
                OhmedaPortConfig.ParseSettingsNode(ohmedaConfigNode);

                var armCuffConfigNode = settingsRootNode.Element(ArmCuffXNodeName);
                ArmCuffPortConfig.ParseSettingsNode(armCuffConfigNode);
            }
        }
    }

    /// <inheritdoc />
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        // Copying from any other settings type is rejected after logging rather than silently
        // copying nothing.
        if (settingsToCopy is not PortConfigurationSettings settingsCast)
        {
            Logging.Logger.Error("PortConfigurationSettings.CopyFrom: settingsToCopy was not PortConfigurationSettings");
            throw new ArgumentException("PortConfigurationSettings was not PortConfigurationSettings");
        }

        // The base call clears the change flag, so a fresh copy starts unchanged.
        base.CopyFrom(settingsToCopy);

        // New PortConfig instances are built so the copy never shares mutable config objects with
        // the source.
        ExpansionBoardPortConfig = new(
            settingsCast.ExpansionBoardPortConfig.PortName,
            settingsCast.ExpansionBoardPortConfig.BaudRate,
            settingsCast.ExpansionBoardPortConfig.DeviceType,
            // Not copied: the file path is mostly a runtime setting
            string.Empty);
        OhmedaPortConfig = new(
            settingsCast.OhmedaPortConfig.PortName,
            settingsCast.OhmedaPortConfig.BaudRate,
            settingsCast.OhmedaPortConfig.DeviceType,
            // Not copied: the file path is mostly a runtime setting
            string.Empty);
        ArmCuffPortConfig = new(
            settingsCast.ArmCuffPortConfig.PortName,
            settingsCast.ArmCuffPortConfig.BaudRate,
            settingsCast.ArmCuffPortConfig.DeviceType,
            // Not copied: the file path is mostly a runtime setting
            string.Empty);
    }
}
