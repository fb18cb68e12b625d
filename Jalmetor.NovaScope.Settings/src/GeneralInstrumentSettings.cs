/*
 * Keeps a single positive byte rate, BytesPerMinute, and stores it as one attribute on an element
 * named after Name. The setter replaces non-positive values with the default of 3,000,000.
 * ParseSettingsNode goes through that setter, so a zero or negative value from a file is not kept.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

public class GeneralInstrumentSettings : SettingsBase, ISettings
{
    private const string LastBytesPerMinuteXAttributeName = "LastBytesPerMinute";

    private const long DefaultBytesPerMinute = 3000000;

    private long bytesPerMinute;

    /// <summary>
    /// Starts from the default, so the rate is positive before any parse or set.
    /// </summary>
    public GeneralInstrumentSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps) => bytesPerMinute = DefaultBytesPerMinute;

    public GeneralInstrumentSettings(GeneralInstrumentSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) =>
        CopyFrom(other);

    public long BytesPerMinute
    {
        get => bytesPerMinute;
        set
        {
            if (CheckEditable())
            {
                // For example, 0 or -10 becomes 3,000,000, while 1,500 is kept as is.
                bytesPerMinute = value > 0 ? value : DefaultBytesPerMinute;
            }
        }
    }

    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? settingsRoot = null;

        // Returns null when another settings type is being stored.
        if (settingsToStore == SettingType)
        {
            settingsRoot = new XElement(Name);

            settingsRoot.Add(new XAttribute(LastBytesPerMinuteXAttributeName, BytesPerMinute));
        }

        return settingsRoot;
    }

    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        if (CheckEditable())
        {
            // A null root or a missing child leaves the current rate unchanged.
            settingsRootNode = settingsRootNode?.Element(Name);

            if (settingsRootNode != null)
            {
                BytesPerMinute = settingsRootNode.Attribute(LastBytesPerMinuteXAttributeName)
                    .ParseLong(DefaultBytesPerMinute);
            }
        }
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not GeneralInstrumentSettings otherAsGeneralInstrumentSettings)
        {
            Logger.Error($"{nameof(GeneralInstrumentSettings)}.{nameof(CopyFrom)}: settingsToCopy was not {nameof(GeneralInstrumentSettings)}");
            throw new ArgumentException($"{nameof(GeneralInstrumentSettings)} was not {nameof(GeneralInstrumentSettings)}");
        }

        base.CopyFrom(settingsToCopy);

        // Reads through the other instance's getter and writes the field directly, so
        // CheckEditable is not consulted. The copied rate has already passed through the other
        // instance's constructor, setter or copy, each of which keeps it positive.
        bytesPerMinute = otherAsGeneralInstrumentSettings.BytesPerMinute;
    }
}
