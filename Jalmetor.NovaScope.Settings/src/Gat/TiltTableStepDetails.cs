using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.Gat;

#region Using Directives

using System;
using System.Collections.ObjectModel;
using General;
using General.Enums;
using LanguageStore;
using Logging;
using SettingsFiles;

#endregion

/// <summary>
/// This has the details of a step in the Gat maneuver, for the tilt table type
/// </summary>
public class TiltTableStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Private Enumerations

    /// <summary>
    /// Member names are the element names in the saved file, and "Deg" marks the angle as degrees.
    /// </summary>
    private enum XmlNames
    {
        // ReSharper disable InconsistentNaming
        DurationSec,
        TableAngleDeg
        // ReSharper restore InconsistentNaming
    }

    #endregion

    #region Private Fields

    private SettingsValueMinMax<TimeSpan> duration;
    /// <summary>
    /// Table angle in whole degrees, as the XmlNames member says.
    /// </summary>
    private SettingsValueMinMax<int> tableAngle;

    #endregion

    #region Public Constructor

    public TiltTableStepDetails(TiltTableStepDetails other)
        : base(other)
    {
        // Cleared first and then filled by CopyFrom with new value objects.
        duration   = null;
        tableAngle = null;
        CopyFrom(other);
    }

    public TiltTableStepDetails(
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

        tableAngle = new SettingsValueMinMax<int>(
            XmlNames.TableAngleDeg.ToString(),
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
            String fullInstructions = LanguageStore.Instance.GetString(
                Instructions,
                null)!;
            if (fullInstructions.Contains("{0}"))
            {
                // The text is expected to hold a single placeholder, for the table angle.
                fullInstructions = String.Format(fullInstructions, TableAngle.Value);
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
                fullInstructions = String.Format(fullInstructions, TableAngle.Value);
            }

            return fullInstructions;
        }
    }


    #region Public Properties

    /// <summary>
    /// Table angle of the step.
    /// </summary>
    public SettingsValueMinMax<int> TableAngle
    {
        get => tableAngle;
        // Init only; when CheckEditable returns false the value passed in is dropped.
        init
        {
            if (CheckEditable())
            {
                tableAngle = value;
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
    /// Copies the settings of another TiltTableStepDetails object to this one.
    /// </summary>
    ///
    /// <param name="settingsToCopy">This object must be a TiltTableStepDetails</param>
    ///
    /// <exception cref="ArgumentException">
    /// Thrown if the passed object (other) isn't a <see cref="TiltTableStepDetails"/>.
    /// </exception>
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        if (settingsToCopy is not TiltTableStepDetails other)
        {
            Logger.Error(
                $"{nameof(TiltTableStepDetails)}." + nameof(CopyFrom) +
                ": settingsToCopy was not " + nameof(TiltTableStepDetails));

            throw new ArgumentException(
                nameof(settingsToCopy) + " was not " + nameof(TiltTableStepDetails));
        }

        base.CopyFrom(settingsToCopy);

        duration   = new SettingsValueMinMax<TimeSpan>(other.Duration);
        // Built from the source's field, which holds the same object its TableAngle property
        // returns.
        tableAngle = new SettingsValueMinMax<int>(other.tableAngle);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new TiltTableStepDetails(this);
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
        // Duration is written in seconds and the angle as a plain integer; ParseSettingsNode reads
        // them back the same way.
        Duration.AddSettingsNode(
            settingsNode,
            p => p.TotalSeconds.ToString());
        TableAngle.AddSettingsNode(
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
        duration.ParseSettingsNode(
            settingsRootNode,
            p => TimeSpan.FromSeconds(p.ParseNumber()));

        // The angle is read as a number, matching the plain integer text written above.
        tableAngle.ParseSettingsNode(
            settingsRootNode,
            p => p.ParseNumber());
    }
}

/// <summary>
/// This has the details of a step in the Gat maneuver, for the time controlled type
/// </summary>
public class TimeControlledStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Private Enumerations

    /// <summary>
    /// The only setting of this step is its duration, stored in seconds.
    /// </summary>
    private enum XmlNames
    {
        // ReSharper disable InconsistentNaming
        DurationSec
        // ReSharper restore InconsistentNaming
    }

    #endregion

    #region Private Fields

    private SettingsValueMinMax<TimeSpan> duration;

    #endregion

    #region Public Constructor

    public TimeControlledStepDetails(TimeControlledStepDetails other)
        : base(other)
    {
        duration = null;
        CopyFrom(other);
    }

    public TimeControlledStepDetails(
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
    }

    #endregion

    #region Public Properties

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
    /// Copies the settings of another TimeControlledStepDetails object to this one.
    /// </summary>
    ///
    /// <param name="settingsToCopy">This object must be a TimeControlledStepDetails</param>
    ///
    /// <exception cref="ArgumentException">
    /// Thrown if the passed object (other) isn't a <see cref="TimeControlledStepDetails"/>.
    /// </exception>
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        if (settingsToCopy is not TimeControlledStepDetails other)
        {
            Logger.Error(
                $"{nameof(TimeControlledStepDetails)}." + nameof(CopyFrom) +
                ": settingsToCopy was not " + nameof(TimeControlledStepDetails));

            throw new ArgumentException(
                nameof(settingsToCopy) + " was not " + nameof(TimeControlledStepDetails));
        }

        base.CopyFrom(settingsToCopy);

        duration = new SettingsValueMinMax<TimeSpan>(other.Duration);
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new TimeControlledStepDetails(this);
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
    }
}
