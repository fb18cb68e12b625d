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
/// This has the details of a step in the Gat maneuver, for the sinus massage type
/// </summary>
public class SinusMassageStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Private Enumerations

    /// <summary>
    /// "value" is lower case because it is the attribute name in the saved file, as in
    /// &lt;MassageSide value="Left"/&gt;.
    /// </summary>
    private enum XmlNames
    {
        // ReSharper disable InconsistentNaming
        value,
        DurationSec,
        MassageSide
        // ReSharper restore InconsistentNaming
    }

    #endregion

    #region Private Fields

    private SettingsValueMinMax<TimeSpan> duration;
    private ESide side;

    #endregion

    #region Public Constructor

    public SinusMassageStepDetails(SinusMassageStepDetails other)
        : base(other)
    {
        duration = null;
        CopyFrom(other);
    }

    public SinusMassageStepDetails(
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
        // A new step starts with no massage side, and no side icon is set for it.
        side     = ESide.Unknown;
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
                // The side is shown through its translated text under the key "ESide." plus the
                // enum name, such as "ESide.Left".
                fullInstructions = String.Format(
                    fullInstructions,
                    LanguageStore.Instance.GetString(
                        "ESide." + Side,
                        null)!);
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
                    LanguageStore.Instance.GetString(
                        "ESide." + Side,
                        null)!);
            }

            return fullInstructions;
        }
    }

    #region Public Properties

    /// <summary>
    /// Indicate which side to do the massage on
    /// </summary>
    public ESide Side
    {
        get => side;
        set
        {
            // Equal values are skipped, so no icon update and no change notice happen when nothing
            // changes.
            if (side != value && CheckEditable()) {
                side = value;
                switch (side)
                {
                    case ESide.Left:
                        Icon = "/Icons/App.GAT.MassageLeft.png";
                        break;
                    case ESide.Right:
                        Icon = "/Icons/App.GAT.MassageRight.png";
                        break;
                    // Unknown keeps whichever icon was set before.
                    case ESide.Unknown:
                        break;
                }

                OnPropertyChanged(nameof(Side));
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
    /// Copies the settings of another SinusMassageStepDetails object to this one.
    /// </summary>
    ///
    /// <param name="settingsToCopy">This object must be a SinusMassageStepDetails</param>
    ///
    /// <exception cref="ArgumentException">
    /// Thrown if the passed object (other) isn't a <see cref="SinusMassageStepDetails"/>.
    /// </exception>
    public override void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        if (settingsToCopy is not SinusMassageStepDetails other)
        {
            Logger.Error(
                $"{nameof(SinusMassageStepDetails)}." + nameof(CopyFrom) +
                ": settingsToCopy was not " + nameof(SinusMassageStepDetails));

            throw new ArgumentException(
                nameof(settingsToCopy) + " was not " + nameof(SinusMassageStepDetails));
        }

        base.CopyFrom(settingsToCopy);

        duration = new SettingsValueMinMax<TimeSpan>(other.Duration);
        // The field is copied directly, so no change notice is raised and the icon is left as it
        // was.
        side     = other.side;
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new SinusMassageStepDetails(this);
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

        XElement sideNode = new(XmlNames.MassageSide.ToString());
        // The side is written by its enum name, which the parser then looks up by name.
        sideNode.Add(new XAttribute(XmlNames.value.ToString(), Side));
        settingsNode.Add(sideNode);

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

        // When the element is missing, the side is left as it was; when its value is not an ESide
        // name, it falls back to Unknown.
        XElement? sideNode = settingsRootNode.Element(XmlNames.MassageSide.ToString());
        if (sideNode != null)
        {
            string sideString = sideNode.Attribute(XmlNames.value.ToString())?.Value ?? string.Empty;
            // Name check first, so Enum.Parse cannot throw on an unknown or empty text.
            if (Enum.IsDefined(typeof(ESide), sideString))
            {
                side = (ESide) Enum.Parse(typeof(ESide), sideString);
            }
            else
            {
                side = ESide.Unknown;
            }
        }
    }
}
