/*
 * Holds the settings of a drug-administration step: a duration value plus a drug name and an
 * administration instruction kept as plain strings. The settings constructor starts the strings
 * empty, ParseSettingsNode reads them from child elements that carry a value attribute, and
 * CreateSettingsNode writes the same shape back after the duration. FullInstructions and
 * PatientFullInstructions put the two strings into the localized text when it has placeholders.
 * Copies go through CopyFrom, which creates a new duration object and takes over the string
 * references.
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

public class DrugAdministrationStepDetails : ManeuverStepDetails, IDurationDetails
{
    #region Enums
    
        /// <summary>
        /// The lowercase value member is used as the attribute name that holds a string, as in
        /// &lt;DrugName value="..."/&gt;; the other names are element names.
        /// </summary>
        private enum XmlNames
        {
            DurationSec,
            DrugName,
            AdministrationInstruction,
            value
        }
    
    #endregion

    #region Fields
    
    private string administrationInstruction;
    
    private string drugName;
    private SettingsValueMinMax<TimeSpan>? duration;
        
    #endregion

    #region Construction

    public DrugAdministrationStepDetails(DrugAdministrationStepDetails other)
        : base(other)
    {
        // Placeholders only; CopyFrom overwrites all three fields before the constructor returns.
        this.administrationInstruction = null!;
        this.drugName = null!;
        this.duration = null!;
        this.CopyFrom(other);
    }

    public DrugAdministrationStepDetails(ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
        : base(settingType, profileSpecific, supportedApps)
    {
        this.duration = new SettingsValueMinMax<TimeSpan>(XmlNames.DurationSec.ToString(), settingType,
            profileSpecific, supportedApps);
        // Empty strings rather than null, so the Format calls and XAttribute constructors below
        // get a value even before anything is parsed.
        this.drugName = string.Empty;
        this.administrationInstruction = string.Empty;
    }

    #endregion

    #region Properties

    public override string FullInstructions
    {
        get
        {
            var returnValue = LanguageStore.LanguageStore.Instance.GetString(this.Instructions);

            //Instert the drug name into the instructions, assuming there is an {x} string in the Instructions text that needs to be filled.
            //{ 0 } is the index of the drug name in the destination string, ｛1}is the administration Instruction token.
            if (returnValue.Contains("{0}"))
            {
                // {0} becomes DrugName and {1} AdministrationInstruction: a template "Give {0}
                // {1}" with name "N" and instruction "slowly" gives "Give N slowly".
                returnValue = String.Format(returnValue, this.DrugName, this.AdministrationInstruction);
            }

            return returnValue;
        }
    }
    public override string PatientFullInstructions
    {
        get
        {
            var returnValue = LanguageStore.LanguageStore.Instance.GetString(this.PatientInstructions);
            // Same substitution, applied to the text looked up from PatientInstructions.
            if (returnValue.Contains("{0}"))
            {
                returnValue = String.Format(returnValue, this.DrugName, this.AdministrationInstruction);
            }
            return returnValue;
        }
    }
    
    public string DrugName
    {
        get => this.drugName;
        // Assignments on a read-only instance are ignored, leaving the current name.
        set
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            this.drugName = value;
        }
    }

    public string AdministrationInstruction
    {
        get => this.administrationInstruction;
        set
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            this.administrationInstruction = value;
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
        if (settingsToCopy is not DrugAdministrationStepDetails stepSettingsToCopy)
        {
            Logger.Error($"{nameof(DrugAdministrationStepDetails)}.{nameof(this.CopyFrom)}: settingsToCopy was not DrugAdministrationStepDetails");
            throw new ArgumentException($"settingsToCopy was not {nameof(DrugAdministrationStepDetails)}");
        }

        base.CopyFrom(settingsToCopy);

        this.duration = new SettingsValueMinMax<TimeSpan>(stepSettingsToCopy.Duration);
        // Strings are immutable, so taking the source's references gives the same effect as
        // copying them.
        this.drugName = stepSettingsToCopy.drugName;
        this.administrationInstruction = stepSettingsToCopy.administrationInstruction;
    }

    public override ManeuverStepDetails Duplicate()
    {
        return new DrugAdministrationStepDetails(this);
    }

    public override XElement CreateSettingsNode(XElement settingsNode, ESettingsType settingsToStore)
    {
        // Duration is written in seconds, then one element each for the drug name and instruction,
        // each with its text in a value attribute.
        this.Duration.AddSettingsNode(settingsNode,
            p => p.TotalSeconds.ToString());

        XElement setting = new XElement($"{XmlNames.DrugName}");
        setting.Add(new XAttribute($"{XmlNames.value}", DrugName));
        settingsNode.Add(setting);

        XElement instructionChildNode = new XElement($"{XmlNames.AdministrationInstruction}");
        instructionChildNode.Add(new XAttribute($"{XmlNames.value}", AdministrationInstruction));
        settingsNode.Add(instructionChildNode);

        return settingsNode;
    }

    public override void ParseSettingsNode(XElement settingsRootNode)
    {
        // A missing or unparsable duration falls back to 0 seconds, the value passed to
        // ParseNumber.
        this.duration!.ParseSettingsNode(settingsRootNode, 
            p => TimeSpan.FromSeconds(p.ParseNumber(0)));

        var drugNameNode = settingsRootNode.Element($"{XmlNames.DrugName}");

        // A missing element keeps the current name; an element without a value attribute sets it
        // to the empty string. Both strings are assigned to the fields directly, not through the
        // setters.
        if (drugNameNode != null)
        {
            this.drugName = drugNameNode.Attribute($"{XmlNames.value}")?.Value ?? string.Empty;
        }
        
        var instructionsNode = settingsRootNode.Element($"{XmlNames.AdministrationInstruction}");

        if (instructionsNode != null)
        {
            this.administrationInstruction = instructionsNode.Attribute($"{XmlNames.value}")?.Value ?? string.Empty;
        }
    }
    #endregion
}
