/*
 * Holds the settings of a deep-breathing step: a total duration plus inhale and exhale times in
 * milliseconds, each kept in a SettingsValueMinMax. The settings constructor creates the three
 * values under their XML names, ParseSettingsNode fills them from a step's XML node, and
 * CreateSettingsNode writes them back in the same units. The instruction properties look up
 * localized text and, when it holds a {0} placeholder, put the inhale and exhale times into it as
 * whole seconds. Duplicate and the copy constructor both go through CopyFrom, which gives the new
 * instance its own value objects.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Gat;

public class DeepBreathingStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Enums
    
    /// <summary>
    /// Each member's ToString() is used as the XML element name of a value, so renaming a member
    /// changes the stored file format.
    /// </summary>
    private enum XmlNames
    {
        DurationSec,
        InhaleTimeMSec,
        ExhaleTimeMSec
    }
    
    #endregion

    #region Fields
    
    /// <summary>
    /// Nullable because the copy constructor clears the fields before CopyFrom assigns them; the
    /// getters use ! on the expectation that they are set by then.
    /// </summary>
    private SettingsValueMinMax<TimeSpan>? duration;
    
    private SettingsValueMinMax<int>? exhaleTime;
    private SettingsValueMinMax<int>? inhaleTime;

    #endregion

    #region Construction

    /// <summary>
    /// Clears the fields and then lets CopyFrom fill base state and all three values from other.
    /// </summary>
    public DeepBreathingStepDetails(DeepBreathingStepDetails other)
        : base(other)
    {
        this.duration = null;
        this.inhaleTime = null;
        this.exhaleTime = null;

        this.CopyFrom(other);
    }

    public DeepBreathingStepDetails(ESettingsType settingType, bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(settingType, profileSpecific, supportedApps)
    {
        // The element name given here is what the value's own AddSettingsNode and
        // ParseSettingsNode use, so DurationSec is both written and read for Duration.
        this.duration = new SettingsValueMinMax<TimeSpan>(XmlNames.DurationSec.ToString(), settingType,
            profileSpecific, supportedApps);
        this.inhaleTime = new SettingsValueMinMax<int>(XmlNames.InhaleTimeMSec.ToString(), settingType,
            profileSpecific, supportedApps);
        this.exhaleTime = new SettingsValueMinMax<int>(XmlNames.ExhaleTimeMSec.ToString(), settingType,
            profileSpecific, supportedApps);
    }

    #endregion

    #region Properties

    public override string FullInstructions
    {
        get
        {
            var returnValue = LanguageStore.LanguageStore.Instance.GetString(this.Instructions);

            // Insert the values into the instructions, assuming 
            // there are {x} placeholders in the string that need to be filled.
            // {0} is the inhale time in seconds, {1} is the exhale time in seconds.
            if (returnValue.Contains("{0}"))
            {
                // Integer division truncates toward zero: an inhale time of 5000 ms shows as 5 and
                // 4500 ms as 4. A template using a placeholder above {1} would make String.Format
                // throw FormatException.
                returnValue = String.Format(returnValue,
                    this.InhaleTime.Value / 1000,
                    this.ExhaleTime.Value / 1000);
            }

            return returnValue;
        }
    }

    public override string PatientFullInstructions
    {
        get
        {
            var returnValue = LanguageStore.LanguageStore.Instance.GetString(this.PatientInstructions);

            // Insert the values into the instructions, assuming 
            // there are {x} placeholders in the string that need to be filled.
            // {0} is the inhale time in seconds, {1} is the exhale time in seconds.
            if (returnValue.Contains("{0}"))
            {
                // Same substitution as FullInstructions, but on the text looked up from
                // PatientInstructions.
                returnValue = String.Format(returnValue,
                    this.InhaleTime.Value / 1000,
                    this.ExhaleTime.Value / 1000);
            }

            return returnValue;
        }
    }

    public SettingsValueMinMax<int> InhaleTime
    {
        get => this.inhaleTime!;
        // Init-only, so it can be set only in an object initializer; on an instance that
        // CheckEditable reports as read-only the assignment is ignored and the constructor's value
        // stays.
        init
        {
            if (!this.CheckEditable())
            {
                return;
            }

            this.inhaleTime = value;
        }
    }

    public SettingsValueMinMax<int> ExhaleTime
    {
        get => this.exhaleTime!;
        init
        {
            if (!this.CheckEditable())
            {
                return;
            }

            this.exhaleTime = value;
        }
    }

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
    /// <summary>
    /// Rejects any other step type with a logged error and ArgumentException, copies base state
    /// first and then builds new value objects from the source.
    /// </summary>
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        if (settingsToCopy is not DeepBreathingStepDetails stepSettingsToCopy)
        {
            Logger.Error($"{nameof(DeepBreathingStepDetails)}.{nameof(this.CopyFrom)}: settingsToCopy was not DeepBreathingStepDetails");
            throw new ArgumentException($"settingsToCopy was not {nameof(DeepBreathingStepDetails)}");
        }

        base.CopyFrom(settingsToCopy);

        this.duration = new SettingsValueMinMax<TimeSpan>(stepSettingsToCopy.Duration);
        this.inhaleTime = new SettingsValueMinMax<int>(stepSettingsToCopy.inhaleTime);
        this.exhaleTime = new SettingsValueMinMax<int>(stepSettingsToCopy.exhaleTime);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new DeepBreathingStepDetails(this);
    }

    public override XElement CreateSettingsNode(XElement settingsNode, ESettingsType settingsToStore)
    {
        // Duration is stored in seconds and the two times in milliseconds, matching the units
        // ParseSettingsNode expects: a 90 s duration is written as "90" and read back with
        // TimeSpan.FromSeconds.
        this.Duration.AddSettingsNode(settingsNode,
            p => p.TotalSeconds.ToString());

        this.InhaleTime.AddSettingsNode(settingsNode,
            p => p.ToString());

        this.ExhaleTime.AddSettingsNode(settingsNode,
            p => p.ToString());

        return settingsNode;
    }

    public override void ParseSettingsNode(XElement settingsRootNode)
    {
        // 60 (seconds) and 5000 (milliseconds) are the fallbacks passed to ParseNumber. The fields
        // are dereferenced with !, so this relies on them having been created by a constructor.
        this.duration!.ParseSettingsNode(settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber(60)));

        this.inhaleTime!.ParseSettingsNode(settingsRootNode,
            p => p.ParseNumber(5000));

        this.exhaleTime!.ParseSettingsNode(settingsRootNode,
            p => p.ParseNumber(5000));
    }
    #endregion
}
