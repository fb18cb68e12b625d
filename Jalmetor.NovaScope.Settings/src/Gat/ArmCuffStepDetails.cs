/*
 * Holds the settings of an arm cuff maneuver step: a duration, an arm cuff interval and an arm
 * cuff count, each wrapped in a SettingsValueMinMax. One constructor creates the three values
 * under XML names taken from the nested enum. The copy constructor and Duplicate go through
 * CopyFrom, which rejects any other step type. CreateSettingsNode writes the two time spans as
 * seconds and the count as an integer. ParseSettingsNode reads the same element names back into
 * the existing value objects.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;

using System.Collections.ObjectModel;
using System.Xml.Linq;

using SettingsFiles = Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Gat;
public class ArmCuffStepDetails : ManeuverStepDetails, IDurationDetails {
    public ArmCuffStepDetails(ArmCuffStepDetails other) : base(other) {
        // The fields are set to null! only to satisfy non-nullable analysis; CopyFrom replaces all
        // three before the constructor returns.
        armCuffCount = null!;
        armCuffInterval = null!;
        duration = null!;
        CopyFrom(other);
    }
    public ArmCuffStepDetails(SettingsFiles.ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps) : base(settingType, profileSpecific, supportedApps) {
        duration = new(XmlNames.DurationSec.ToString(), settingType, profileSpecific, supportedApps);
        armCuffInterval = new(XmlNames.ArmCuffIntervalSec.ToString(), settingType, profileSpecific, supportedApps);
        armCuffCount = new(XmlNames.ArmCuffCount.ToString(), settingType, profileSpecific, supportedApps);
    }
    /// <summary>
    /// Init-only, so after construction the interval and count change only through CopyFrom; when
    /// CheckEditable returns false the assignment is skipped without an error.
    /// </summary>
    public SettingsValueMinMax<TimeSpan> ArmCuffInterval { get => armCuffInterval; init { if (CheckEditable()) { armCuffInterval = value; } } }
    public SettingsValueMinMax<int> ArmCuffCount { get => armCuffCount; init { if (CheckEditable()) { armCuffCount = value; } } }
    public SettingsValueMinMax<TimeSpan> Duration { get => duration; set { if (CheckEditable()) { duration = value; } } }
    public override void CopyFrom(ManeuverStepDetails settingsToCopy) {
        if (settingsToCopy is not ArmCuffStepDetails details) {
            Logger.Error($"{nameof(ArmCuffStepDetails)}.{nameof(CopyFrom)}: {nameof(settingsToCopy)} was not {nameof(ArmCuffStepDetails)}");
            throw new ArgumentException($"{nameof(settingsToCopy)} was not {nameof(ArmCuffStepDetails)}");
        }
        base.CopyFrom(settingsToCopy);
        // Each field gets a new SettingsValueMinMax constructed from the source's value object
        // rather than the source's instance itself.
        duration = new(details.Duration);
        armCuffInterval = new(details.ArmCuffInterval);
        armCuffCount = new(details.ArmCuffCount);
    }
    public override ManeuverStepDetails Duplicate() => new ArmCuffStepDetails(this);
    public override XElement CreateSettingsNode(XElement settingsNode, SettingsFiles.ESettingsType settingsToStore) {
        // Time spans are stored as total seconds, so a 90-second duration is written as 90;
        // ParseSettingsNode converts back with TimeSpan.FromSeconds.
        Duration.AddSettingsNode(settingsNode, static p => p.TotalSeconds.ToString());
        ArmCuffInterval.AddSettingsNode(settingsNode, static p => p.TotalSeconds.ToString());
        ArmCuffCount.AddSettingsNode(settingsNode, static p => p.ToString());
        return settingsNode;
    }
    public override void ParseSettingsNode(XElement settingsRootNode) {
        duration.ParseSettingsNode(settingsRootNode, static p => TimeSpan.FromSeconds(p.ParseNumber(0)));
        armCuffInterval.ParseSettingsNode(settingsRootNode, static p => TimeSpan.FromSeconds(p.ParseNumber(0)));
        armCuffCount.ParseSettingsNode(settingsRootNode, static p => p.ParseNumber(99));
    }
    /// <summary>
    /// Member names become the XML element names through ToString, so renaming a member changes the
    /// stored file format.
    /// </summary>
    enum XmlNames { DurationSec, ArmCuffIntervalSec, ArmCuffCount }
    SettingsValueMinMax<int> armCuffCount;
    SettingsValueMinMax<TimeSpan> armCuffInterval, duration;
}
