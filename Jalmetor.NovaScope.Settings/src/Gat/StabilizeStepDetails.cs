using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.Gat;

#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using General;
using General.Enums;
using LanguageStore;
using Logging;
using SettingsFiles;

#endregion

/// <summary>
/// This has the details of a step in the Gat maneuver, for the stabilize step type
/// </summary>
public class StabilizeStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Private Enumerations

    private enum XmlNames
    {
        // ReSharper disable InconsistentNaming
        DurationSec,
        CalibrateStartAtTime,
        CalibrateEnable
        // ReSharper restore InconsistentNaming
    }

    #endregion

    #region Private Fields

    private bool calibrateEnable;
    private SettingsValueMinMax<TimeSpan> calibrateStartAtTime;
    private SettingsValueMinMax<TimeSpan> duration;

    #endregion

    #region Public Constructor

    public StabilizeStepDetails(StabilizeStepDetails other)
        : base(other)
    {
        calibrateStartAtTime = null;
        duration             = null;
        CopyFrom(other);
    }

    public StabilizeStepDetails(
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

        // Calibration is on for a new step, which matches the default of true used when the
        // attribute is missing on read.
        calibrateEnable = true;

        calibrateStartAtTime = new SettingsValueMinMax<TimeSpan>(
            XmlNames.CalibrateStartAtTime.ToString(),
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
        get
        {
            string fullInstructions;
            // With calibration off the stored instruction key is ignored and the fixed relax text
            // is shown in its place.
            if (CalibrateEnable)
            {
                fullInstructions = LanguageStore.Instance.GetString(
                    Instructions,
                    null)!;
                if (fullInstructions.Contains("{0}"))
                {
                    // The remaining time is shown as minutes and seconds; a 300 s duration with
                    // calibration at 60 s gives "04:00". A negative difference makes the DateTime
                    // constructor throw, so CalibrateStartAtTime must not exceed Duration.
                    fullInstructions = String.Format(
                        fullInstructions,
                        String.Format(
                            CultureInfo.CurrentCulture,
                            "{0:mm:ss}",
                            new DateTime((Duration.Value - CalibrateStartAtTime.Value).Ticks)),
                        Instructions);
                }
            }
            else
            {
                fullInstructions = LanguageStore.Instance.GetString(
                    "GAT.StepRelaxInstruction",
                    null)!;
            }

            return fullInstructions;
        }
    }

    public override string PatientFullInstructions
    {
        get
        {
            string fullInstructions;
            if (CalibrateEnable)
            {
                fullInstructions = LanguageStore.Instance.GetString(
                    PatientInstructions,
                    null)!;
                if (fullInstructions.Contains("{0}"))
                {
                    fullInstructions = String.Format(
                        fullInstructions,
                        String.Format(
                            CultureInfo.CurrentCulture,
                            "{0:mm:ss}",
                            new DateTime((Duration.Value - CalibrateStartAtTime.Value).Ticks)),
                        PatientInstructions);
                }
            }
            else
            {
                fullInstructions = LanguageStore.Instance.GetString(
                    "GAT.StepRelaxInstruction",
                    null)!;
            }

            return fullInstructions;
        }
    }

    #region Public Properties

    /// <summary>
    /// Calibration state of the step.
    /// </summary>
    public bool CalibrateEnable
    {
        get => calibrateEnable;
        set
        {
            if (calibrateEnable != value && CheckEditable())
            {
                calibrateEnable = value;
                OnPropertyChanged(nameof(CalibrateEnable));
            }
        }
    }

    /// <summary>
    /// Calibrate start time of the step.
    /// </summary>
    public SettingsValueMinMax<TimeSpan> CalibrateStartAtTime
    {
        get => calibrateStartAtTime;
        init
        {
            if (CheckEditable())
            {
                calibrateStartAtTime = value;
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
    /// Copies the settings of another StabilizeStepDetails object to this one.
    /// </summary>
    ///
    /// <param name="settingsToCopy">This object must be a StabilizeStepDetails</param>
    ///
    /// <exception cref="ArgumentException">
    /// Thrown if the passed object (other) isn't a <see cref="StabilizeStepDetails"/>.
    /// </exception>
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        if (settingsToCopy is not StabilizeStepDetails other)
        {
            Logger.Error(
                $"{nameof(StabilizeStepDetails)}." + nameof(CopyFrom) +
                ": settingsToCopy was not " + nameof(StabilizeStepDetails));

            throw new ArgumentException(
                nameof(settingsToCopy) + " was not " + nameof(StabilizeStepDetails));
        }

        base.CopyFrom(settingsToCopy);

        duration             = new SettingsValueMinMax<TimeSpan>(other.Duration);
        calibrateEnable      = other.CalibrateEnable;
        calibrateStartAtTime = new SettingsValueMinMax<TimeSpan>(other.CalibrateStartAtTime);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new StabilizeStepDetails(this);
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
        Duration.AddSettingsNode(
            settingsNode,
            p => p.TotalSeconds.ToString());

        // Calibration on/off is an attribute on the step node, unlike the other values, which get
        // their own child nodes.
        settingsNode.Add(
            new XAttribute(
                XmlNames.CalibrateEnable.ToString(),
                calibrateEnable));

        CalibrateStartAtTime.AddSettingsNode(
            settingsNode,
            p => p.TotalSeconds.ToString());

        return settingsNode;
    }

    #endregion

    /// <summary>
    /// Parses the XNode holding the control settings into the control settings.
    /// </summary>
    /// <param name="settingsRootNode"> The holding node.</param>
    public override void ParseSettingsNode(XElement settingsRootNode)
    {
        duration.ParseSettingsNode(
            settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber()));
        // A missing attribute reads as true, so files saved before this setting keep calibration
        // on.
        calibrateEnable = settingsRootNode.Attribute(XmlNames.CalibrateEnable.ToString()).ParseBoolean(true);

        calibrateStartAtTime.ParseSettingsNode(
            settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber()));
    }
}
