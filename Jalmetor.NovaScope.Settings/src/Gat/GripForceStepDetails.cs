/*
 * Holds the settings of a grip-force step: a duration and an integer grip force fraction, each in
 * a SettingsValueMinMax keyed by its XML name. The settings constructor creates both values,
 * ParseSettingsNode fills them from a step's XML node, and CreateSettingsNode writes them back.
 * Duplicate and the copy constructor go through CopyFrom, which builds new value objects from the
 * source.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Gat;

public class GripForceStepDetails : ManeuverStepDetails, IDurationDetails
{

    #region Enums
    
    private enum XmlNames
    {
        DurationSec,
        /// <summary>
        /// Used as the stored element name exactly as spelled, so changing it would stop existing
        /// files from being read into GripForceFraction.
        /// </summary>
        GripForceFractionPrecent
    }
    
    #endregion
    
    #region Fields
    
    private SettingsValueMinMax<TimeSpan>? duration;
    
    /// <summary>
    /// Nullable because the copy constructor clears it before CopyFrom assigns it.
    /// </summary>
    private SettingsValueMinMax<int>? gripForceFraction;

    #endregion
    
    #region Construction

    /// <summary>
    /// Clears both values and then lets CopyFrom fill base state and both values from other.
    /// </summary>
    public GripForceStepDetails(GripForceStepDetails other)
        : base(other)
    {
        this.duration = null;
        this.gripForceFraction = null;

        this.CopyFrom(other);
    }

    public GripForceStepDetails(ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
        : base(settingType, profileSpecific, supportedApps)
    {
        this.duration = new SettingsValueMinMax<TimeSpan>(XmlNames.DurationSec.ToString(), settingType, profileSpecific, supportedApps);
        this.gripForceFraction = new SettingsValueMinMax<int>(XmlNames.GripForceFractionPrecent.ToString(), settingType, profileSpecific, supportedApps);
    }

    #endregion
    
    #region Properties
    
    /// <summary>
    /// Adjustable grip force fraction of the step
    /// </summary>
    public SettingsValueMinMax<int> GripForceFraction
    {
        get => this.gripForceFraction!;
        // Assignments on a read-only instance are ignored.
        set
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            this.gripForceFraction = value;
        }
    }

    /// <summary>
    /// Duration of the step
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
        if (settingsToCopy is not GripForceStepDetails stepSettingsToCopy)
        {
            Logger.Error($"{nameof(GripForceStepDetails)}.{nameof(this.CopyFrom)}: settingsToCopy was not GripForceStepDetails");
            throw new ArgumentException($"settingsToCopy was not {nameof(GripForceStepDetails)}");
        }

        base.CopyFrom(settingsToCopy);

        // Both values are rebuilt as new objects, so later changes to one step's values do not
        // reach the other's.
        this.duration = new SettingsValueMinMax<TimeSpan>(stepSettingsToCopy.Duration);
        this.gripForceFraction = new SettingsValueMinMax<int>(stepSettingsToCopy.gripForceFraction);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new GripForceStepDetails(this);
    }

    public override XElement CreateSettingsNode(XElement settingsNode, ESettingsType settingsToStore)
    {
        // Duration is written in seconds: a 45 s step is stored as "45" and read back with
        // TimeSpan.FromSeconds.
        this.Duration.AddSettingsNode(settingsNode, 
            p => p.TotalSeconds.ToString());
            
        this.GripForceFraction.AddSettingsNode(settingsNode,
            p => p.ToString());

        return settingsNode;
    }

    public override void ParseSettingsNode(XElement settingsRootNode)
    {
        // 0 is the fallback passed to ParseNumber for both values, so a missing duration reads as
        // zero seconds.
        this.duration!.ParseSettingsNode(settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber(0)));
        
        this.gripForceFraction!.ParseSettingsNode(settingsRootNode,
            p => p.ParseNumber(0));
    }
    
    #endregion
    
}
