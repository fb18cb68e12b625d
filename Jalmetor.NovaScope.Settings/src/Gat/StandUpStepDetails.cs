/*
 * Defines the two stand-up directions and the settings of a stand step: the direction, a fixed
 * duration and an optional maximum duration. The settings constructor starts the direction as
 * Stand and creates both durations, ParseSettingsNode reads them from XML, and CreateSettingsNode
 * writes them back, leaving out the maximum duration when it is zero. FullInstructions chooses the
 * instruction text by direction. Duplicate and the copy constructor go through CopyFrom, which
 * builds new value objects from the source.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Gat;

/// <summary>
/// Stored in XML as the integer value, so Stand is written as "0" and Sit as "1"; changing these
/// numbers changes how existing files are read.
/// </summary>
public enum EStandUpType
{
    Stand = 0,
    Sit
}

public class StandStepDetails : ManeuverStepDetails, IDurationWithConditionDetails
{
    #region Enums
    
    private enum XmlNames
    {
        DurationSec,
        MaximumDurationSec,
        StandUpType,
        value
    }
    #endregion

    #region Fields
    private SettingsValueEnum<EStandUpType>? standUpType;
    
    private SettingsValueMinMax<TimeSpan>? duration;
    
    private SettingsValueMinMax<TimeSpan>? maximumDuration;
    
    #endregion
    
    #region Construction
    /// <summary>
    /// Clears all three values and then lets CopyFrom fill base state and them from other.
    /// </summary>
    public StandStepDetails(StandStepDetails other)
        : base(other)
    {
        this.standUpType = null;
        this.duration = null;
        this.maximumDuration = null;
        
        this.CopyFrom(other);
    }

    public StandStepDetails(ESettingsType settingType, bool profileSpecific, Collection<EApplication>? supportedApps)
        : base(settingType, profileSpecific, supportedApps)
    {
        this.standUpType = new SettingsValueEnum<EStandUpType>(EStandUpType.Stand, XmlNames.StandUpType.ToString(),
            settingType, profileSpecific, supportedApps);
        this.duration = new SettingsValueMinMax<TimeSpan>(XmlNames.DurationSec.ToString(), settingType, 
            profileSpecific, supportedApps);
        this.maximumDuration = new SettingsValueMinMax<TimeSpan>(XmlNames.MaximumDurationSec.ToString(), settingType, 
            profileSpecific, supportedApps);
    }
    #endregion
    
    #region Properties
    /// <summary>
    /// The getter returns null only while standUpType is unset, which happens inside the copy
    /// constructor before CopyFrom runs.
    /// </summary>
    public EStandUpType? StandUpType
    {
        get { return this.standUpType?.Value; }
        init
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            if (value != null)
            {
                // Writes into the existing enum value object rather than replacing it; null
                // assignments are ignored.
                this.standUpType!.Value = value.Value;
            }
        }
    }

    public override string FullInstructions
    {
        get
        {
            string returnValue;

            // Stand uses the Instructions text with any <b> and </b> tags removed; any other
            // direction uses StandUpInstructions.
            if (this.standUpType!.Value == EStandUpType.Stand)
            {
                // This maneuver still uses the old instructions as the new instructions are for stand-to-sit instead of sit-to-stand instructions
                returnValue = LanguageStore.LanguageStore.Instance.GetString(this.Instructions) ?? string.Empty;

                // The old scripts put some HTML here, but we no longer support that
                returnValue = returnValue.Replace("<b>", string.Empty).Replace("</b>", string.Empty);
            }
            else
            {
                returnValue = LanguageStore.LanguageStore.Instance.GetString(this.StandUpInstructions);
            }

            return returnValue;
        }
    }
    
    public override string PatientFullInstructions
    {
        get
        {
            return LanguageStore.LanguageStore.Instance.GetString(this.PatientInstructions);
        }
    }

    public SettingsValueMinMax<TimeSpan> MaximumDuration
    {
        get => this.maximumDuration!;
        // Assignments on a read-only instance are ignored.
        set
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            this.maximumDuration = value;
        }
    }

    /// <summary>
    /// Duration of the step as a fixed value
    /// </summary>
    public SettingsValueMinMax<TimeSpan> Duration
    {
        get => this.duration!;
        set
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            this.duration = value;
        }
    }

    #endregion
    
    #region Methods
    
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        if (settingsToCopy is not StandStepDetails stepSettingsToCopy)
        {
            Logger.Error($"{nameof(StandStepDetails)}.{nameof(this.CopyFrom)}: settingsToCopy was not StandStepDetails");
            throw new ArgumentException($"settingsToCopy was not {nameof(StandStepDetails)}");
        }

        base.CopyFrom(settingsToCopy);

        this.standUpType = new SettingsValueEnum<EStandUpType>(stepSettingsToCopy.standUpType);
        this.duration = new SettingsValueMinMax<TimeSpan>(stepSettingsToCopy.Duration);
        this.maximumDuration = new SettingsValueMinMax<TimeSpan>(stepSettingsToCopy.MaximumDuration);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new StandStepDetails(this);
    }

    public override XElement CreateSettingsNode(XElement settingsNode, ESettingsType settingsToStore)
    {
        XElement child;

        this.Duration.AddSettingsNode(settingsNode, 
            p => p.TotalSeconds.ToString(CultureInfo.InvariantCulture));

        // A zero maximum duration writes no element, and ParseSettingsNode then falls back to 0
        // seconds, so zero survives a save and reload.
        if (0 != this.maximumDuration!.Value.TotalMilliseconds)
        {
            // One MaximumDurationSec element is added per entry that GetSettingsChildren returns,
            // each holding that entry in a value attribute.
            foreach (var attributeWithType in this.MaximumDuration.GetSettingsChildren(settingsToStore))
            {
                child = new XElement($"{XmlNames.MaximumDurationSec}");
                child.Add(new XAttribute($"{XmlNames.value}", attributeWithType));
                settingsNode.Add(child);
            }
        }

        child = new XElement($"{XmlNames.StandUpType}");
        // The direction is written as its integer in invariant culture: Sit gives "1".
        child.Add(new XAttribute($"{XmlNames.value}", ((Int32)this.StandUpType.Value).ToString(CultureInfo.InvariantCulture)));
        settingsNode.Add(child);
        
        return settingsNode;
    }

    public override void ParseSettingsNode(XElement settingsRootNode)
    {
        // 0 is the fallback passed to ParseNumber for both durations.
        this.duration!.ParseSettingsNode(settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber(0)));

        this.maximumDuration!.ParseSettingsNode(settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber(0)));

        // Note that the StandUpType attribute is a string value that must be parsed
        var standUpTypeNode = settingsRootNode.Element($"{XmlNames.StandUpType}");
        
        // A missing element or value attribute keeps the current direction. A non-numeric value
        // makes Int32.Parse throw FormatException, and a number outside the enum's members is cast
        // as it stands.
        if (standUpTypeNode != null)
        {
            var valueAttribute = standUpTypeNode.Attribute($"{XmlNames.value}")?.Value;

            if (valueAttribute != null)
            {
                this.standUpType!.Value = (EStandUpType)Int32.Parse(valueAttribute, CultureInfo.InvariantCulture);
            }
        }
    }
    #endregion
}
