using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.Gat;

#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using General;
using General.Enums;
using LanguageStore;
using Logging;
using SettingsFiles;

#endregion

/// <summary>
/// This has the details of a step in the Gat maneuver, for the pressure feedback step type
/// </summary>
public class PressureFeedbackStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Private Enumerations

    /// <summary>
    /// Member names are used as the XML element names, so renaming one breaks reading of files
    /// already saved.
    /// </summary>
    private enum XmlNames
    {
        // ReSharper disable InconsistentNaming
        DurationSec,
        PressureThresholdMmHg,
        PressureTargetMmHg,
        PressureTargetBandMmHg
        // ReSharper restore InconsistentNaming
    }

    #endregion

    #region Private Fields

    private SettingsValueMinMax<TimeSpan> duration;
    private SettingsValueMinMax<int> pressureTarget;
    private SettingsValueMinMax<int> pressureTargetBand;
    private SettingsValueMinMax<int> pressureThreshold;

    #endregion

    #region Public Constructor

    /// <summary>
    /// Fields are cleared and then filled by CopyFrom, which builds new value objects, so the copy
    /// never shares them with the source.
    /// </summary>
    public PressureFeedbackStepDetails(PressureFeedbackStepDetails other)
        : base(other)
    {
        duration              = null;
        pressureTarget        = null;
        pressureTargetBand    = null;
        pressureThreshold     = null;
        CopyFrom(other);
    }

    public PressureFeedbackStepDetails(
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps
    )
        : base(settingType, profileSpecific, supportedApps)
    {
        duration = new SettingsValueMinMax<TimeSpan>(
            XmlNames.DurationSec.ToString(),
            settingType,
            profileSpecific,
            supportedApps);

        pressureThreshold = new SettingsValueMinMax<int>(
            XmlNames.PressureThresholdMmHg.ToString(),
            settingType,
            profileSpecific,
            supportedApps);

        pressureTarget = new SettingsValueMinMax<int>(
            XmlNames.PressureTargetMmHg.ToString(),
            settingType,
            profileSpecific,
            supportedApps);

        pressureTargetBand = new SettingsValueMinMax<int>(
            XmlNames.PressureTargetBandMmHg.ToString(),
            settingType,
            profileSpecific,
            supportedApps);
    }

    #endregion

    /// <summary>
    /// Getter for this step's instructions.
    /// </summary>
    public override string FullInstructions
    {
        // A translated text with a "{0}" placeholder gets the pressure target value; a text
        // without one is returned as it is.
        get
        {
            String fullInstructions = LanguageStore.Instance.GetString(
                Instructions,
                null)!;
            if (fullInstructions.Contains("{0}"))
            {
                fullInstructions = String.Format(
                    fullInstructions,
                    PressureTarget.Value);
            }

            return fullInstructions;
        }
    }

    public override string PatientFullInstructions
    {
        get
        {
            String fullInstructions = LanguageStore.Instance.GetString(
                PatientInstructions,
                null)!;
            if (fullInstructions.Contains("{0}"))
            {
                fullInstructions = String.Format(
                    fullInstructions,
                    PressureTarget.Value);
            }

            return fullInstructions;
        }
    }

    #region Public Properties

    /// <summary>
    /// Pressure threshold of the step.
    /// </summary>
    public SettingsValueMinMax<int> PressureThreshold
    {
        get => pressureThreshold;
        // Init only, and the value is dropped without notice when CheckEditable returns false.
        init
        {
            if (CheckEditable())
            {
                pressureThreshold = value;
            }
        }
    }

    /// <summary>
    /// Pressure target of the step.
    /// </summary>
    public SettingsValueMinMax<int> PressureTarget
    {
        get => pressureTarget;
        init
        {
            if (CheckEditable())
            {
                pressureTarget = value;
            }
        }
    }

    /// <summary>
    /// Pressure target band of the step.
    /// </summary>
    public SettingsValueMinMax<int> PressureTargetBand
    {
        get => pressureTargetBand;
        init
        {
            if (CheckEditable())
            {
                pressureTargetBand = value;
            }
        }
    }

    /// <summary>
    /// Duration of the step (max time to stay in this step).
    /// </summary>
    public SettingsValueMinMax<TimeSpan> Duration
    {
        get => duration;
        set
        {
            if (CheckEditable())
            {
                duration = value;
            }
        }
    }

    #endregion

    #region Override Definition

    /// <summary>
    /// Copies the settings of another PressureFeedbackStepDetails object to this one.
    /// </summary>
    ///
    /// <param name="settingsToCopy">This object must be a PressureFeedbackStepDetails</param>
    ///
    /// <exception cref="ArgumentException">
    /// Thrown if the passed object (other) isn't a <see cref="PressureFeedbackStepDetails"/>.
    /// </exception>
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        // Logged and thrown for a null argument as well, since a null never matches the type
        // pattern.
        if (settingsToCopy is not PressureFeedbackStepDetails other)
        {
            Logger.Error(
                $"{nameof(PressureFeedbackStepDetails)}." + nameof(CopyFrom) +
                ": settingsToCopy was not " + nameof(PressureFeedbackStepDetails));

            throw new ArgumentException(
                nameof(settingsToCopy) + " was not " + nameof(PressureFeedbackStepDetails));
        }

        base.CopyFrom(settingsToCopy);

        // Each value is rebuilt from the source, so later edits to one step do not show in the
        // other.
        duration           = new SettingsValueMinMax<TimeSpan>(other.Duration);
        pressureThreshold  = new SettingsValueMinMax<int>(other.PressureThreshold);
        pressureTarget     = new SettingsValueMinMax<int>(other.PressureTarget);
        pressureTargetBand = new SettingsValueMinMax<int>(other.PressureTargetBand);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new PressureFeedbackStepDetails(this);
    }
    #endregion

    #region Settings Node Methods

    /// <summary>
    /// Adds all the instance's settings to the given <see cref="XElement"/> node.
    /// </summary>
    ///
    /// <param name="settingsNode">
    /// The root node all the other node are added to.
    /// </param>
    ///
    /// <returns>
    /// The settings node with the added settings.
    /// </returns>
    public override XElement CreateSettingsNode(XElement settingsNode, ESettingsType settingsToStore)
    {
        // Duration is stored as a count of seconds; a 90 second step is written as "90".
        Duration.AddSettingsNode(
            settingsNode,
            p => p.TotalSeconds.ToString());
        PressureThreshold.AddSettingsNode(
            settingsNode,
            p => p.ToString());
        PressureTarget.AddSettingsNode(
            settingsNode,
            p => p.ToString());
        PressureTargetBand.AddSettingsNode(
            settingsNode,
            p => p.ToString());

        return settingsNode;
    }

    #endregion

    /// <summary>
    /// Parses the XNode holding the control settings into the control settings.
    /// </summary>
    /// <param name="settingsRootNode"> The holding node.</param>
    public override void ParseSettingsNode(XElement settingsRootNode)
    {
        // Each read reverses the write: durations come back from seconds, pressures and band from
        // plain numbers.
        duration.ParseSettingsNode(
            settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber()));

        pressureThreshold.ParseSettingsNode(
            settingsRootNode,
            p => p.ParseNumber());

        pressureTarget.ParseSettingsNode(
            settingsRootNode,
            p => p.ParseNumber());

        pressureTargetBand.ParseSettingsNode(
            settingsRootNode,
            p => p.ParseNumber());
    }
}
