/*
 * Stores which cuff usage is selected, and exposes every value of the ECuff and
 * ECuffSwitchInterval enums as the choices on offer. CuffUsage is the only persisted value. It is
 * written as one attribute when the requested settings type matches SettingType, and read back
 * into the field when CheckEditable allows.
 */
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

public sealed class FingerCuffSettings : SettingsBase, ISettings
{
    private const string CuffUsageXAttributeName = "CuffUsage";

    /// <summary>
    /// Filled once per instance from Enum.GetValues, so the lists follow the enum definitions and
    /// never change afterwards.
    /// </summary>
    private readonly ECuff[] availableCuffs = Enum.GetValues<ECuff>();

    private readonly ECuffSwitchInterval[] availableSwitchingIntervals = Enum.GetValues<ECuffSwitchInterval>();

    private ECuffUsage currentCuffUsage;

    public FingerCuffSettings(string name, ESettingsType settingType, bool profileSpecific,
        System.Collections.ObjectModel.Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps)
    {
    }

    public FingerCuffSettings(FingerCuffSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) =>
        CopyFrom(other);

    public ECuffUsage CuffUsage
    {
        get => currentCuffUsage;
        set
        {
            if (CheckEditable())
            {
                currentCuffUsage = value;
            }
        }
    }

    /// <summary>
    /// Compares by the enum's underlying values. Any usage ordered after Unknown counts as dual
    /// mode, and Unknown itself gives false.
    /// </summary>
    public bool IsDualCuffMode => CuffUsage > ECuffUsage.Unknown;

    public IEnumerable<ECuff> AvailableCuffs => availableCuffs;

    public IEnumerable<ECuffSwitchInterval> AvailableSwitchingIntervals => availableSwitchingIntervals;

    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? settingsRoot = null;

        // Returns null when another settings type is being stored.
        if (SettingType == settingsToStore)
        {
            settingsRoot = new XElement(Name);

            settingsRoot.Add(new XAttribute(CuffUsageXAttributeName, CuffUsage));
        }

        return settingsRoot;
    }

    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        if (CheckEditable())
        {
            settingsRootNode = settingsRootNode?.Element(GetType().Name);

            if (settingsRootNode != null)
            {
                // Writes the field directly, because the CheckEditable check above already gates
                // this step.
                currentCuffUsage = settingsRootNode.Attribute(CuffUsageXAttributeName)
                    .ParseEnum(ECuffUsage.Unknown);
            }
        }
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not FingerCuffSettings otherAsFingerCuffSettings)
        {
            Logger.Error($"{nameof(FingerCuffSettings)}.{nameof(CopyFrom)}: settingsToCopy was not {nameof(FingerCuffSettings)}");
            throw new ArgumentException($"{nameof(FingerCuffSettings)} was not {nameof(FingerCuffSettings)}");
        }

        base.CopyFrom(settingsToCopy);

        // Copies into the field, so unlike the CuffUsage setter this assignment does not depend on
        // CheckEditable.
        currentCuffUsage = otherAsFingerCuffSettings.CuffUsage;
    }
}
