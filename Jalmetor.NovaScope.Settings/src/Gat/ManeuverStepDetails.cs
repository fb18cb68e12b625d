/*
 * Holds one maneuver step's texts, icon and two flags as a settings object, where every setter
 * writes only when the base CheckEditable returns true. The patient, secondary and stand-up texts
 * fall back to Instructions while their own field is null or whitespace, and the Full properties
 * pass the resolved text to the language store's GetString. Copies go through CopyFrom, which
 * Duplicate reaches through the copy constructor. The XML hooks do nothing here and are virtual
 * for subclasses.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Gat;

public class ManeuverStepDetails : SettingsBase
{
    private const string SettingsName = "ManeuverStepSettings";

    private string icon = string.Empty;
    private string instructions = string.Empty;
    private string patientInstructions = string.Empty;
    private string secondaryInstructions = string.Empty;
    private string standUpInstructions = string.Empty;

    private bool armCuffEnable;

    private bool isPhysiocalEnabled;

    /// <summary>
    /// The base gets the source's name, type, profile flag and apps; because CopyFrom is virtual, a
    /// derived override runs here before the derived constructor body.
    /// </summary>
    public ManeuverStepDetails(ManeuverStepDetails other) : base(
        other.Name,
        other.SettingType,
        other.IsProfileSpecific,
        other.SupportedApplications
    )
    {
        CopyFrom(other);
    }

    /// <summary>
    /// The name is always SettingsName, whatever the caller passes.
    /// </summary>
    public ManeuverStepDetails(
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps
    ) : base(SettingsName, settingType, profileSpecific, supportedApps)
    {
    }

    public virtual string FullInstructions => LanguageStore.LanguageStore.Instance.GetString(Instructions);

    /// <summary>
    /// Because PatientInstructions falls back, this resolves Instructions when no patient text is
    /// set.
    /// </summary>
    public virtual string PatientFullInstructions => LanguageStore.LanguageStore.Instance.GetString(PatientInstructions);

    public virtual string SecondaryFullInstructions => LanguageStore.LanguageStore.Instance.GetString(
        SecondaryInstructions
    );

    public bool ArmCuffEnable
    {
        get => armCuffEnable;
        set
        {
            // When CheckEditable returns false the value is dropped without any error, and the
            // same holds for every setter below.
            if (CheckEditable())
            {
                armCuffEnable = value;
            }
        }
    }

    public bool IsPhysiocalEnabled
    {
        get => isPhysiocalEnabled;
        set
        {
            if (CheckEditable())
            {
                isPhysiocalEnabled = value;
            }
        }
    }

    public string Instructions
    {
        get => instructions;
        set
        {
            if (CheckEditable())
            {
                instructions = value;
            }
        }
    }

    public string PatientInstructions
    {
        get
        {
            // Whitespace counts as unset: after setting "  ", the getter returns Instructions.
            if (!string.IsNullOrWhiteSpace(patientInstructions))
            {
                return patientInstructions;
            }

            return Instructions;
        }
        set
        {
            if (CheckEditable())
            {
                patientInstructions = value;
            }
        }
    }

    public string SecondaryInstructions
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(secondaryInstructions))
            {
                return secondaryInstructions;
            }

            return Instructions;
        }
        set
        {
            if (CheckEditable())
            {
                secondaryInstructions = value;
            }
        }
    }

    /// <summary>
    /// The instructions for standing up from sitting; the operator text while unset.
    /// </summary>
    public string StandUpInstructions
    {
        get => string.IsNullOrWhiteSpace(standUpInstructions) ? Instructions : standUpInstructions;
        set
        {
            if (CheckEditable())
            {
                standUpInstructions = value;
            }
        }
    }

    public string Icon
    {
        get => icon;
        set
        {
            if (CheckEditable())
            {
                icon = value;
            }
        }
    }

    public virtual void CopyFrom(ManeuverStepDetails settingsToCopy)
    {
        base.CopyFrom(settingsToCopy);
        // Backing fields are written directly, so the CheckEditable guards are bypassed and
        // copying works even when this instance is not editable.
        armCuffEnable = settingsToCopy.armCuffEnable;
        isPhysiocalEnabled = settingsToCopy.isPhysiocalEnabled;
        instructions = settingsToCopy.Instructions;
        // Raw fields are copied rather than the properties, so an unset text stays unset and keeps
        // falling back to this instance's Instructions.
        patientInstructions = settingsToCopy.patientInstructions;
        secondaryInstructions = settingsToCopy.secondaryInstructions;
        standUpInstructions = settingsToCopy.standUpInstructions;
        icon = settingsToCopy.icon;
    }

    public virtual ManeuverStepDetails Duplicate()
    {
        // This always builds a plain ManeuverStepDetails, so a derived type without its own
        // override loses its type and extra fields.
        return new ManeuverStepDetails(this);
    }

    public virtual XElement CreateSettingsNode(XElement settingsNode, ESettingsType settingsToStore)
    {
        // The node comes back unchanged, with nothing written for this step.
        return settingsNode;
    }

    /// <summary>
    /// Nothing is read here, so all fields keep their current values.
    /// </summary>
    public virtual void ParseSettingsNode(XElement settingsRootNode)
    {
    }
}
