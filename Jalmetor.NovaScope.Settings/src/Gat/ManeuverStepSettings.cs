/*
 * Holds the settings of one step in a maneuver: its step type, step name, display page, button
 * text and flags, plus a details object whose class is chosen by the step type. The step is
 * written as a single XML element with attributes. Parsing reads the step type first, builds a
 * fresh details object of the matching class through GenerateStepDetails, lets that object read
 * its own part, and then applies the shared attributes on top. Internal static factories build
 * preset steps with fixed instruction keys, icons and value ranges, and ConvertStandUpStep
 * rebuilds arm-cuff stand steps for a chosen posture. Most setters only take effect when the base
 * class's CheckEditable returns true.
 */
namespace Jalmetor.NovaScope.Settings.Gat;

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

/// <summary>
/// Instances come from the constructors, from ParseSettingsNode, or from the static factories
/// below. The factories fill every property in an object initializer, which can reach the private
/// and init setters because the factories are inside the class.
/// </summary>
public sealed class ManeuverStepSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Each member's ToString result is used as an XML attribute name in both CreateSettingsNode
    /// and ParseSettingsNode, so renaming a member changes the stored format and stops older files
    /// from being read.
    /// </summary>
    private enum XmlNames
    {
        stepType,
        stepName,
        icon,
        wifiDisplayPage,
        instructions,
        patientInstructions,
        secondaryInstructions,
        buttonText,
        blinkInstructions,
        armCuffStartAtBegin,
        physiocalEnable,
        armCuffEnable,
    }

    /// <summary>
    /// Passed to the base as Name, which becomes the root element name on write and the element
    /// name that ParseSettingsNode looks for.
    /// </summary>
    private const string SettingsName = "ManeuverStepSettings";

    /// <summary>
    /// Starts as true, the same default ParseSettingsNode uses when the attribute is missing.
    /// </summary>
    private bool armCuffStartAtBegin = true;
    private bool blinkInstructions;
    private string buttonText = string.Empty;
    /// <summary>
    /// Stays null until a factory, GenerateStepDetails or a copy sets it. While it is null,
    /// CreateSettingsNode throws, the instruction getters return an empty string and ArmCuffEnable
    /// reads false.
    /// </summary>
    private ManeuverStepDetails stepDetails;
    private EGATStepName stepName;
    private EGATManeuverStepType stepType;
    private EWifiPage wifiDisplayPage;

    /// <summary>
    /// Passes the fixed settings name to the base together with the caller's type, profile flag and
    /// application list; every step field keeps its default.
    /// </summary>
    public ManeuverStepSettings(
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(SettingsName, settingType, profileSpecific, supportedApps)
    {
    }

    /// <summary>
    /// Takes the base values from the source, then sets StepType before copying. The copy below
    /// only succeeds when both step types already match.
    /// </summary>
    public ManeuverStepSettings(ManeuverStepSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        this.StepType = other.StepType;

        // Because the argument is a ManeuverStepSettings, this resolves to the internal bool
        // CopyFrom overload, not the override that takes SettingsBase. Its result is ignored here.
        // With no details yet, that overload creates them from StepType and then copies the
        // source's details into them.
        this.CopyFrom(other);
    }

    /// <summary>
    /// Builds a transient, non-profile-specific instance with an empty application list.
    /// ParseSettingsNode or a copy then fills it.
    /// </summary>
    public ManeuverStepSettings()
        : this(
            ESettingsType.Transient,
            false,
            new Collection<EApplication>())
    {
    }

    public EGATManeuverStepType StepType
    {
        get => this.stepType;
        // An init accessor, so it can be set only in a constructor or an object initializer. It is
        // still gated by CheckEditable, which means a non-editable instance keeps the default step
        // type.
        private init
        {
            if (this.CheckEditable())
            {
                this.stepType = value;
            }
        }
    }

    public ManeuverStepDetails StepDetails
    {
        get => this.stepDetails;
        // The private setter is used by the factories, GenerateStepDetails and CopyFrom. Each of
        // these paths goes through CheckEditable, so a non-editable instance keeps its current
        // details.
        private set
        {
            if (this.CheckEditable())
            {
                this.stepDetails = value;
            }
        }
    }

    public EGATStepName StepName
    {
        get => this.stepName;
        set
        {
            if (this.CheckEditable())
            {
                this.stepName = value;
            }
        }
    }

    /// <summary>
    /// A plain value outside the XML format: CreateSettingsNode does not write it and neither
    /// CopyFrom overload copies it.
    /// </summary>
    public int StepIndex { get; set; }

    public EWifiPage WifiDisplayPage
    {
        // While secondary instructions are shown, this reads Instruction whatever was stored.
        // CreateSettingsNode writes the field, not this getter, so the stored page is unaffected
        // by that flag.
        get => this.MustDisplaySecondaryInstructions ? EWifiPage.Instruction : this.wifiDisplayPage;
        set
        {
            if (this.CheckEditable())
            {
                this.wifiDisplayPage = value;
            }
        }
    }

    /// <summary>
    /// Returns empty with no details, the secondary full text when MustDisplaySecondaryInstructions
    /// is set, and the full text otherwise.
    /// </summary>
    public string Instructions =>
        this.stepDetails != null ? this.MustDisplaySecondaryInstructions ? this.stepDetails.SecondaryFullInstructions : this.stepDetails.FullInstructions : string.Empty;

    /// <summary>
    /// Chooses its text the same way as Instructions, except that with the flag clear it returns
    /// the patient full text. With the flag set, both getters give the same secondary text.
    /// </summary>
    public string PatientInstructions =>
        this.stepDetails != null ? this.MustDisplaySecondaryInstructions ? this.stepDetails.SecondaryFullInstructions : this.stepDetails.PatientFullInstructions : string.Empty;

    /// <summary>
    /// Only a runtime switch: it is not written to XML and not copied. It changes what
    /// WifiDisplayPage, Instructions and PatientInstructions return.
    /// </summary>
    public bool MustDisplaySecondaryInstructions { get; set; }

    public string ButtonText
    {
        get => this.buttonText;
        private set
        {
            if (this.CheckEditable())
            {
                this.buttonText = value;
            }
        }
    }

    public bool BlinkInstructions
    {
        get => this.blinkInstructions;
        private set
        {
            if (this.CheckEditable())
            {
                this.blinkInstructions = value;
            }
        }
    }

    public bool ArmCuffEnable
    {
        // The value lives on the details object, not on this class, so replacing StepDetails also
        // replaces this flag.
        get => this.stepDetails != null ? this.stepDetails.ArmCuffEnable : false;
        set
        {
            // Unlike the other setters, this does not call CheckEditable. When there are no
            // details the value is silently dropped, and the getter then keeps returning false.
            if (this.stepDetails != null)
            {
                this.stepDetails.ArmCuffEnable = value;
            }
        }
    }

    public bool ArmCuffStartAtBegin
    {
        get => this.armCuffStartAtBegin;
        private set
        {
            if (this.CheckEditable())
            {
                this.armCuffStartAtBegin = value;
            }
        }
    }

    /// <summary>
    /// Builds one element carrying attributes only. The step's own attributes go first, then the
    /// details object adds its part to the same node, and the node it returns receives the last
    /// three attributes. The settingsToStore argument is only handed on to the details.
    /// </summary>
    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        // Writing needs the details for the instruction, icon and physiocal attributes, so a step
        // without details stops here with an error and an exception instead of a partial node.
        if (this.StepDetails == null)
        {
            Logger.Error("ManeuverStepSettings.CreateSettingsNode: stepDetails was null");
            throw new NullReferenceException("stepDetails was null");
        }

        // Enum values are written as their member names through ToString. XAttribute writes bools
        // as lowercase true or false, the form that ParseBoolean reads back.
        var rootNode = new XElement(this.Name);
        rootNode.Add(new XAttribute(XmlNames.stepType.ToString(), this.stepType));
        rootNode.Add(new XAttribute(XmlNames.stepName.ToString(), this.stepName));
        rootNode.Add(new XAttribute(XmlNames.wifiDisplayPage.ToString(), this.wifiDisplayPage));
        rootNode.Add(new XAttribute(XmlNames.buttonText.ToString(), this.buttonText));
        rootNode.Add(new XAttribute(XmlNames.blinkInstructions.ToString(), this.blinkInstructions));

        // The main instructions are always written. The icon and the patient and secondary texts
        // are written only when the details have an icon.
        rootNode.Add(new XAttribute(XmlNames.instructions.ToString(), this.StepDetails.Instructions));
        if (!string.IsNullOrEmpty(this.StepDetails.Icon))
        {
            rootNode.Add(new XAttribute(XmlNames.icon.ToString(), this.StepDetails.Icon));

            // A patient or secondary text that equals the main instructions is left out. When read
            // back, the missing attribute yields the empty default passed to ParseString.
            if (this.StepDetails.Instructions != this.StepDetails.PatientInstructions)
            {
                rootNode.Add(new XAttribute(XmlNames.patientInstructions.ToString(), this.StepDetails.PatientInstructions));
            }

            if (this.StepDetails.Instructions != this.StepDetails.SecondaryInstructions)
            {
                rootNode.Add(new XAttribute(XmlNames.secondaryInstructions.ToString(), this.StepDetails.SecondaryInstructions));
            }
        }

        // The returned node replaces rootNode, so anything the details return is what receives the
        // remaining attributes and is given back to the caller.
        rootNode = this.StepDetails.CreateSettingsNode(rootNode, settingsToStore);

        // ArmCuffEnable is read through the property, which forwards to the details checked as
        // non-null above.
        rootNode.Add(new XAttribute(XmlNames.armCuffEnable.ToString(), this.ArmCuffEnable));
        rootNode.Add(new XAttribute(XmlNames.physiocalEnable.ToString(), this.StepDetails.IsPhysiocalEnabled));
        rootNode.Add(new XAttribute(XmlNames.armCuffStartAtBegin.ToString(), this.armCuffStartAtBegin));

        return rootNode;
    }

    /// <summary>
    /// Accepts either the step element itself or a parent element that contains it. Any mismatch is
    /// logged and leaves the instance unchanged, with no exception.
    /// </summary>
    public void ParseSettingsNode(XElement settingsRootNode)
    {
        // When the given node has a different name, the first child named after this setting is
        // searched for. It may be null if there is none.
        if (settingsRootNode != null && settingsRootNode.Name != this.Name)
        {
            settingsRootNode = settingsRootNode.Element(this.Name);
        }

        // Covers a null argument, a parent without a matching child, and a child lookup that
        // returned null. In each case the log shows the expected name and the name found, or
        // "<empty>".
        if (settingsRootNode == null || settingsRootNode.Name != this.Name)
        {
            var nodeName = settingsRootNode != null ? settingsRootNode.Name.ToString() : "<empty>";
            Logger.Error(CultureInfo.InvariantCulture,$"ManeuverStepSettings.ParseSettingsNode: '{this.Name}' expected, but '{nodeName}' found.");
            return;
        }

        // When the instance is not editable, the node is checked as above but nothing is read from
        // it.
        if (this.CheckEditable())
        {
            // The step type must be read first, because GenerateStepDetails uses it to pick the
            // details class. A missing or unreadable value falls back to UserControlled.
            this.stepType = settingsRootNode.Attribute(XmlNames.stepType.ToString()).ParseEnum(EGATManeuverStepType.UserControlled);
            // Every "GAT." is removed before parsing, so "GAT.StepValsalva" and "StepValsalva"
            // both give StepValsalva. If TryParse fails, its out argument is set to the enum's
            // default value and no error is logged.
            Enum.TryParse(settingsRootNode.Attribute(XmlNames.stepName.ToString()).ParseString(string.Empty).Replace("GAT.", string.Empty), out this.stepName);
            this.wifiDisplayPage = settingsRootNode.Attribute(XmlNames.wifiDisplayPage.ToString()).ParseEnum(EWifiPage.Home);
            this.buttonText = settingsRootNode.Attribute(XmlNames.buttonText.ToString()).ParseString(string.Empty);
            this.blinkInstructions = settingsRootNode.Attribute(XmlNames.blinkInstructions.ToString()).ParseBoolean(false);
            // Always builds a new details object, discarding earlier details and their values. For
            // a step type without a case, the old details stay, and with none at all the check
            // below throws.
            this.GenerateStepDetails();
            if (this.StepDetails == null)
            {
                Logger.Error("ManeuverStepSettings.CreateSettingsNode: stepDetails was null");
                throw new NullReferenceException("stepDetails was null");
            }

            // The details read their own part first. The shared attributes set below then
            // overwrite the instruction, icon, cuff and physiocal values on them.
            this.StepDetails.ParseSettingsNode(settingsRootNode);

            // These overwrite whatever the details parsed. Missing attributes become empty
            // strings, so a patient or secondary text that was left out on write comes back empty.
            this.StepDetails.Instructions = settingsRootNode.Attribute(XmlNames.instructions.ToString()).ParseString(string.Empty);
            this.StepDetails.PatientInstructions = settingsRootNode.Attribute(XmlNames.patientInstructions.ToString()).ParseString(string.Empty);
            this.StepDetails.SecondaryInstructions = settingsRootNode.Attribute(XmlNames.secondaryInstructions.ToString()).ParseString(string.Empty);
            var icon = settingsRootNode.Attribute(XmlNames.icon.ToString()).ParseString(string.Empty);
            // Turns a null result from ParseString into an empty string, so the icon is never null
            // after parsing.
            this.StepDetails.Icon = string.IsNullOrEmpty(icon) ? string.Empty : icon;
            // Set only after the details exist. Before that, the ArmCuffEnable setter would have
            // dropped the value.
            this.ArmCuffEnable = settingsRootNode.Attribute(XmlNames.armCuffEnable.ToString()).ParseBoolean(false);
            // Missing attributes give physiocal enabled and cuff start at the beginning, matching
            // the field default above.
            this.StepDetails.IsPhysiocalEnabled = settingsRootNode.Attribute(XmlNames.physiocalEnable.ToString()).ParseBoolean(true);
            this.armCuffStartAtBegin = settingsRootNode.Attribute(XmlNames.armCuffStartAtBegin.ToString()).ParseBoolean(true);
        }
    }

    /// <summary>
    /// Requires a ManeuverStepSettings and throws ArgumentException for any other type. Unlike the
    /// internal bool overload, it copies even when the step types differ.
    /// </summary>
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not ManeuverStepSettings otherSetting)
        {
            Logger.Error("ManeuverStepSettings.CopyFrom: settingsToCopy was not ManeuverStepSettings");
            throw new ArgumentException("settingsToCopy was not ManeuverStepSettings");
        }

        base.CopyFrom(settingsToCopy);

        // Writes the backing fields directly, so CheckEditable is not consulted for these values,
        // and the init-only step type can be changed here.
        this.stepType = otherSetting.StepType;
        this.stepName = otherSetting.StepName;
        // Reads the source through its getter. A source that is showing secondary instructions
        // therefore passes on Instruction rather than its stored page.
        this.wifiDisplayPage = otherSetting.WifiDisplayPage;
        this.buttonText = otherSetting.ButtonText;
        this.blinkInstructions = otherSetting.blinkInstructions;

        // When there are no local details, or the runtime classes differ, the source's details are
        // duplicated; a source without details leaves null. When the classes match, the existing
        // object is copied in place. Either way ArmCuffEnable travels with the details.
        if (this.stepDetails == null || this.stepDetails.GetType() != otherSetting.StepDetails?.GetType())
        {
            this.StepDetails = otherSetting.StepDetails?.Duplicate();
        }
        else
        {
            this.StepDetails?.CopyFrom(otherSetting.StepDetails);
        }

        // StepIndex and MustDisplaySecondaryInstructions are not copied by this method.
        this.armCuffStartAtBegin = otherSetting.ArmCuffStartAtBegin;
    }

    public override string ToString()
    {
        // Gives text such as "ManeuverStep 'StepValsalva'", using the step name only.
        return $"ManeuverStep '{this.stepName}'";
    }

    /// <summary>
    /// A rest step of type PressureFeedbackRest, with the breathe-normally instruction and a
    /// duration between 5 seconds and 59:59. The caller chooses the name and whether physiocal is
    /// on.
    /// </summary>
    internal static ManeuverStepSettings GetValsalvaRestStep(EGATStepName stepName, SettingsBase baseSetting, TimeSpan duration, bool physiocalEnable = true)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.PressureFeedbackRest,
            StepName = stepName,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails =
                new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Instructions = "GAT.StepBreatheNormallyInstruction",
                    Icon = "/Icons/App.GAT.NormalBreathing.png",
                    IsPhysiocalEnabled =
                        physiocalEnable,
                    Duration =
                        new SettingsValueMinMax<TimeSpan>(
                            "DurationSec",
                            baseSetting.SettingType,
                            baseSetting.IsProfileSpecific,
                            baseSetting.SupportedApplications)
                        {
                            Min = new TimeSpan(0, 0, 5),
                            Max = new TimeSpan(0, 59, 59),
                            Value = duration,
                        },
                },
        };
    }

    /// <summary>
    /// Matches GetValsalvaRestStep except for its step type, TimeControlled, so GenerateStepDetails
    /// still picks the same details class on reload.
    /// </summary>
    internal static ManeuverStepSettings GetDeepBreathingRestStep(EGATStepName stepName, SettingsBase baseSetting, TimeSpan duration, bool physiocalEnable = true)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = stepName,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(
                baseSetting.SettingType,
                baseSetting.IsProfileSpecific,
                baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepBreatheNormallyInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled = physiocalEnable,
                Duration = new SettingsValueMinMax<TimeSpan>(
                    "DurationSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// A TimeControlled rest step that differs from the deep-breathing rest only in its relax
    /// instruction key.
    /// </summary>
    internal static ManeuverStepSettings GetRestStep(EGATStepName stepName, SettingsBase baseSetting, TimeSpan duration, bool physiocalEnable = true)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = stepName,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepRelaxInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled = physiocalEnable,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// This is the entry step. It has no icon, so CreateSettingsNode does not store an icon for
    /// it.
    /// </summary>
    internal static ManeuverStepSettings GetStartStep(SettingsBase baseSetting)
    {
        // Uses plain ManeuverStepDetails, which carries no duration, so the step only ends through
        // the user's Start button.
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.UserControlled,
            StepName = EGATStepName.Start,
            WifiDisplayPage = EWifiPage.Home,
            ButtonText = "GAT.Button.Start",
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new ManeuverStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StartInstruction",
                Icon = string.Empty,
                IsPhysiocalEnabled = true,
            },
        };
    }

    /// <summary>
    /// A relax step after the massage, with physiocal off and the usual 5 second to 59:59 duration
    /// range.
    /// </summary>
    internal static ManeuverStepSettings GetPostMassageStep(SettingsBase baseSetting, TimeSpan duration)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = EGATStepName.StepPostMassage,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepRelaxInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled = false,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// Its duration upper bound is 59 seconds instead of 59:59, so its range is 5 to 59 seconds.
    /// Physiocal is off.
    /// </summary>
    internal static ManeuverStepSettings GetPreMassageStep(SettingsBase baseSetting, TimeSpan duration)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = EGATStepName.StepPreMassage,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepPreMassage",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled = false,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 0, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// A PressureFeedbackRest baseline with the breathe-normally-before-Valsalva instruction and
    /// physiocal on.
    /// </summary>
    internal static ManeuverStepSettings GetValsalvaBaselineStep(SettingsBase baseSetting, TimeSpan duration)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.PressureFeedbackRest,
            StepName = EGATStepName.StepBaseline,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepBreatheNormallyBeforeValsalvaInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled = true,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// A TimeControlled baseline with the breathe-normally instruction. The Valsalva baseline
    /// differs in step type and instruction key.
    /// </summary>
    internal static ManeuverStepSettings GetDeepBreathingBaselineStep(SettingsBase baseSetting, TimeSpan duration)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = EGATStepName.StepBaseline,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepBreatheNormallyInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled = true,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// A TimeControlled baseline with the relax instruction and physiocal on. It shares the
    /// StepBaseline name with the other baseline factories.
    /// </summary>
    internal static ManeuverStepSettings GetBaselineStep(SettingsBase baseSetting, TimeSpan duration)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = EGATStepName.StepBaseline,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepRelaxInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled =
                    true,
                Duration =
                    new SettingsValueMinMax<TimeSpan>(
                        "DurationSec",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                    {
                        Min = new TimeSpan(0, 0, 5),
                        Max = new TimeSpan(0, 59, 59),
                        Value = duration,
                    },
            },
        };
    }

    /// <summary>
    /// Same shape as GetBaselineStep, with only the step name set to StepResponse.
    /// </summary>
    internal static ManeuverStepSettings GetResponseStep(SettingsBase baseSetting, TimeSpan duration)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = EGATStepName.StepResponse,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepRelaxInstruction",
                Icon = "/Icons/App.GAT.NormalBreathing.png",
                IsPhysiocalEnabled =
                    true,
                Duration =
                    new SettingsValueMinMax<TimeSpan>(
                        "DurationSec",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                    {
                        Min = new TimeSpan(0, 0, 5),
                        Max = new TimeSpan(0, 59, 59),
                        Value = duration,
                    },
            },
        };
    }

    /// <summary>
    /// This rebuilds a stand-test step from an existing arm-cuff step for the chosen posture,
    /// keeping its duration, cuff interval, cuff count and cuff enable. Each of the three name
    /// groups maps to its sitting or lying variant, and only the baseline variant has the cuff
    /// start at the beginning set to false, as in the default stand test. Any other step is
    /// returned as the same instance, not as a copy.
    /// </summary>
    public static ManeuverStepSettings ConvertStandUpStep(ManeuverStepSettings baseSetting, bool isSitNotLying)
    {
        ManeuverStepSettings returnValue;
        // Only arm-cuff steps are converted, since the duration, interval and count are read from
        // ArmCuffStepDetails. Those three values must be non-null.
        if (baseSetting.StepDetails is ArmCuffStepDetails details)
        {
            // Each case matches both posture names of a group, so a step can be switched from
            // sitting to lying and back.
            switch (baseSetting.stepName)
            {
                case EGATStepName.StepSitDownBaseline:
                case EGATStepName.StepSupineBaseline:
                    returnValue = GetStandUpStep(baseSetting, details.Duration.Value, isSitNotLying ? EStandTestStepType.BaselineSitting : EStandTestStepType.BaselineLying, details.ArmCuffInterval.Value, details.ArmCuffCount.Value, false, baseSetting.ArmCuffEnable);
                    break;
                case EGATStepName.StepStandUpFromSitting:
                case EGATStepName.StepStandUpFromSupine:
                    returnValue = GetStandUpStep(baseSetting, details.Duration.Value, isSitNotLying ? EStandTestStepType.SitDownTestStanding : EStandTestStepType.LieDownTestStanding, details.ArmCuffInterval.Value, details.ArmCuffCount.Value, true, baseSetting.ArmCuffEnable);
                    break;
                // For example, a StepSupine step with isSitNotLying true becomes
                // SitDownTestSitting, which GetStandUpStep turns into a StepSitDown step with the
                // sit-down instruction and icon.
                case EGATStepName.StepSitDown:
                case EGATStepName.StepSupine:
                    returnValue = GetStandUpStep(baseSetting, details.Duration.Value, isSitNotLying ? EStandTestStepType.SitDownTestSitting : EStandTestStepType.LieDownTestLying, details.ArmCuffInterval.Value, details.ArmCuffCount.Value, true, baseSetting.ArmCuffEnable);
                    break;
                // An arm-cuff step whose name is in no group is returned unchanged, as with
                // non-arm-cuff steps.
                default:
                    returnValue = baseSetting;
                    break;
            }
        }
        else
        {
            returnValue = baseSetting;
        }

        return returnValue;
    }

    /// <summary>
    /// Builds an ArmCuffMeasuring step from a stand-test type. The switch picks the name,
    /// instruction key and icon. The two standing types also get physiocal off and a cuff count
    /// limited to one.
    /// </summary>
    internal static ManeuverStepSettings GetStandUpStep(SettingsBase baseSetting, TimeSpan duration, EStandTestStepType stepType, TimeSpan armCuffInterval, int armCuffCount, bool armCuffStartAtBegin, bool armCuffEnabled)
    {
        EGATStepName stepName;
        string instructions;
        string icon;
        // Each type maps to a fixed name, instruction key and icon. The two baseline types and the
        // two test types reuse the same instruction keys.
        switch (stepType)
        {
            case EStandTestStepType.BaselineSitting:
                stepName = EGATStepName.StepSitDownBaseline;
                instructions = "GAT.StepSitDownInstruction";
                icon = "/Icons/App.GAT.SitDown.png";
                break;
            case EStandTestStepType.BaselineLying:
                stepName = EGATStepName.StepSupineBaseline;
                instructions = "GAT.StepSupineInstruction";
                icon = "/Icons/App.GAT.TiltTable.png";
                break;
            case EStandTestStepType.SitDownTestStanding:
                stepName = EGATStepName.StepStandUpFromSitting;
                instructions = "GAT.StepStandUpInstruction";
                icon = "/Icons/App.GAT.StandUp.png";
                break;
            case EStandTestStepType.LieDownTestLying:
                stepName = EGATStepName.StepSupine;
                instructions = "GAT.StepSupineInstruction";
                icon = "/Icons/App.GAT.TiltTable.png";
                break;
            case EStandTestStepType.LieDownTestStanding:
                stepName = EGATStepName.StepStandUpFromSupine;
                instructions = "GAT.StepStandUpInstruction";
                icon = "/Icons/App.GAT.StandUpFromLieDown.png";
                break;
            // The default case also covers SitDownTestSitting, so that value ends up with the
            // StepSitDown name and icon.
            default:
                stepName = EGATStepName.StepSitDown;
                instructions = "GAT.StepSitDownInstruction";
                icon = "/Icons/App.GAT.SitDown.png";
                break;
        }

        // For example, SitDownTestStanding gives StepStandUpFromSitting with the stand-up icon,
        // physiocal off and an ArmCuffCount range of 1 to 1. BaselineSitting gives physiocal on
        // and a count range of 1 to 60. The cuff interval range is 1 to 60 minutes for every type.
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.ArmCuffMeasuring,
            StepName = stepName,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = armCuffEnabled,
            ArmCuffStartAtBegin = armCuffStartAtBegin,
            StepDetails = new ArmCuffStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = instructions,
                Icon = icon,
                IsPhysiocalEnabled =
                    stepType != EStandTestStepType.LieDownTestStanding && stepType != EStandTestStepType.SitDownTestStanding,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
                ArmCuffInterval = new SettingsValueMinMax<TimeSpan>(
                    "ArmCuffIntervalSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 1, 0),
                    Max = new TimeSpan(0, 60, 0),
                    Value = armCuffInterval,
                },
                ArmCuffCount = new SettingsValueMinMax<int>("ArmCuffCount", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = 1,
                    Max = stepType == EStandTestStepType.LieDownTestStanding || stepType == EStandTestStepType.SitDownTestStanding
                        ? 1
                        : 60,
                    Value = armCuffCount,
                },
            },
        };
    }

    /// <summary>
    /// Has no parameters: the duration is fixed at 10 minutes and calibration starts at 4 minutes.
    /// Both are range-limited settings, the start time from zero to 59:59. The page is Home.
    /// </summary>
    internal static ManeuverStepSettings GetStabilizeStep(SettingsBase baseSetting)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.Stabilize,
            StepName = EGATStepName.StepStabilize,
            WifiDisplayPage = EWifiPage.Home,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new StabilizeStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepCalibratePressureInstruction",
                Icon = "/Icons/App.GAT.ArmCuff.png",
                IsPhysiocalEnabled = true,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = new TimeSpan(0, 10, 0),
                },
                CalibrateStartAtTime = new SettingsValueMinMax<TimeSpan>("CalibrateStartAtTime", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 0),
                    Max = new TimeSpan(0, 59, 59),
                    Value = new TimeSpan(0, 4, 0),
                },
                CalibrateEnable = true,
            },
        };
    }

    /// <summary>
    /// When isConditional is true this gives the optional calibration step name, and otherwise the
    /// mandatory one. Either way it is a CalibratePressure step with blinking instructions.
    /// </summary>
    internal static ManeuverStepSettings GetCalibratePressureStep(SettingsBase baseSetting, bool isConditional = true)
    {
        // The flag changes only the step name; the step type, instruction key, icon and blinking
        // are the same for both names.
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.CalibratePressure,
            StepName = isConditional ? EGATStepName.StepConditionalCalibratePressure : EGATStepName.StepCalibratePressure,
            WifiDisplayPage =
                EWifiPage.Home,
            ButtonText =
                string.Empty,
            BlinkInstructions = true,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new ManeuverStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepOptionalCalibratePressureInstruction",
                Icon = "/Icons/App.GAT.ArmCuff.png",
                IsPhysiocalEnabled = true,
            },
        };
    }

    /// <summary>
    /// The page is TableAngle. The angle is a range-limited setting from -90 to 90 around the given
    /// value.
    /// </summary>
    internal static ManeuverStepSettings GetTiltTableStep(SettingsBase baseSetting, TimeSpan duration, int angle)
    {
        return new ManeuverStepSettings(
            baseSetting.SettingType,
            baseSetting.IsProfileSpecific,
            baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TiltTable,
            StepName = EGATStepName.StepTiltTable,
            WifiDisplayPage = EWifiPage.TableAngle,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TiltTableStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepTiltTableInstruction",
                Icon = "/Icons/App.GAT.TiltTable.png",
                IsPhysiocalEnabled = true,
                Duration = new SettingsValueMinMax<TimeSpan>(
                    "DurationSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },

                TableAngle =
                    new SettingsValueMinMax<int>(
                        "TableAngleDeg",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                        {
                            Min = -90,
                            Max = 90,
                            Value = angle,
                        },
            },
        };
    }

    /// <summary>
    /// The instructions argument goes to AdministrationInstruction. The step's own Instructions
    /// stays the fixed drug-administration key.
    /// </summary>
    internal static ManeuverStepSettings GetDrugAdministrationStep(SettingsBase baseSetting, TimeSpan duration, string drugName, string instructions)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.DrugAdministration,
            StepName = EGATStepName.StepDrugAdministration,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new DrugAdministrationStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepDrugAdministrationInstruction",
                Icon = "/Icons/App.GAT.Drugs.png",
                IsPhysiocalEnabled =
                    true,
                DrugName = drugName,
                AdministrationInstruction = instructions,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// The side picks both the step name and the instruction key. The duration here is capped at
    /// one minute. With no icon, CreateSettingsNode stores neither icon, patient nor secondary text
    /// for this step.
    /// </summary>
    internal static ManeuverStepSettings GetCarotidSinusMassageStep(SettingsBase baseSetting, TimeSpan duration, ESide side)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.SinusMassage,
            StepName =
                side == ESide.Left
                    ? EGATStepName
                        .StepCarotidSinusMassageLeft
                    : EGATStepName
                        .StepCarotidSinusMassageRight,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new SinusMassageStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = side == ESide.Left
                    ? "GAT.StepCarotidSinusMassageInstructionLeft"
                    : "GAT.StepCarotidSinusMassageInstructionRight",
                Icon = string.Empty,
                IsPhysiocalEnabled = false,
                Side = side,
                Duration = new SettingsValueMinMax<TimeSpan>("DurationSec", baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 1, 0),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// A user-controlled step ended by the confirm button. It is the only factory that also sets
    /// ArmCuffStartAtBegin to false outside the stand test.
    /// </summary>
    internal static ManeuverStepSettings GetCarotidSinusMassageWarningStep(SettingsBase baseSetting)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.UserControlled,
            StepName = EGATStepName.StepCarotidSinusMassageWarning,
            WifiDisplayPage = EWifiPage.Home,
            ButtonText = "GAT.Button.Confirm",
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = false,
            StepDetails = new ManeuverStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepCarotidSinusMassageWarningInstruction",
                Icon = "/Icons/App.GAT.RedExclamationMark.png",
                IsPhysiocalEnabled = true,
            },
        };
    }

    /// <summary>
    /// A PressureFeedback step on the ExhaleFeedback page with physiocal off. Its threshold (5 to
    /// 40), target (10 to 50) and band (1 to 40) are range-limited settings named in mmHg.
    /// </summary>
    internal static ManeuverStepSettings GetValsalvaStep(SettingsBase baseSetting, TimeSpan duration, int thresholdPressure, int targetPressure, int pressureBand)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.PressureFeedback,
            StepName = EGATStepName.StepValsalva,
            WifiDisplayPage = EWifiPage.ExhaleFeedback,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new PressureFeedbackStepDetails(
                baseSetting.SettingType,
                baseSetting.IsProfileSpecific,
                baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepValsalvaInstruction",
                Icon = "/Icons/App.GAT.Valsalva.png",
                IsPhysiocalEnabled = false,
                Duration =
                    new SettingsValueMinMax<TimeSpan>(
                        "DurationSec",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                    {
                        Min = new TimeSpan(0, 0, 5),
                        Max = new TimeSpan(0, 59, 59),
                        Value = duration,
                    },

                PressureThreshold =
                    new SettingsValueMinMax<int>(
                        "PressureThresholdMmHg",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                        {
                            Min = 5,
                            Max = 40,
                            Value = thresholdPressure,
                        },

                PressureTarget =
                    new SettingsValueMinMax<int>(
                        "PressureTargetMmHg",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                        {
                            Min = 10,
                            Max = 50,
                            Value = targetPressure,
                        },

                PressureTargetBand =
                    new SettingsValueMinMax<int>(
                        "PressureTargetBandMmHg",
                        baseSetting.SettingType,
                        baseSetting.IsProfileSpecific,
                        baseSetting.SupportedApplications)
                        {
                            Min = 1,
                            Max = 40,
                            Value = pressureBand,
                        },
            },
        };
    }

    /// <summary>
    /// Inhale and exhale times are in milliseconds, each limited to 1667 to 13333. The page is
    /// DeepBreathingFeedback and physiocal is off.
    /// </summary>
    internal static ManeuverStepSettings GetDeepBreathingStep(SettingsBase baseSetting, TimeSpan duration, int inhaleTimeMs, int exhaleTimeMs)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.DeepBreathing,
            StepName = EGATStepName.DeepBreathing,
            WifiDisplayPage = EWifiPage.DeepBreathingFeedback,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new DeepBreathingStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = "GAT.StepDeepBreathingInstruction",
                Icon = "/Icons/App.GAT.DeepBreathing.png",
                IsPhysiocalEnabled = false,
                Duration = new SettingsValueMinMax<TimeSpan>(
                    "DurationSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },

                InhaleTime = new SettingsValueMinMax<int>(
                    "InhaleTimeMSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = 1667,
                    Max = 13333,
                    Value = inhaleTimeMs,
                },

                ExhaleTime = new SettingsValueMinMax<int>(
                    "ExhaleTimeMSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = 1667,
                    Max = 13333,
                    Value = exhaleTimeMs,
                },
            },
        };
    }

    /// <summary>
    /// Every variant is a TimeControlled step with time-controlled details. Only the ColdPressor variant gets
    /// a button, which the user presses when the hand is removed.
    /// </summary>
    internal static ManeuverStepSettings GetColdPressorStep(SettingsBase baseSetting, TimeSpan duration, EColdPressorTestStepType stepType)
    {
        // These initial values are overwritten in every switch branch, including the default.
        var stepName = EGATStepName.StepBaseline;
        var instructions = string.Empty;
        var buttonText = string.Empty;
        var icon = string.Empty;
        switch (stepType)
        {
            case EColdPressorTestStepType.ColdPressor:
                stepName = EGATStepName.StepColdPressor;
                instructions = "GAT.StepColdPressorInstruction";
                buttonText = "GAT.Button.HandRemoved";
                icon = "/Icons/App.GAT.HandInWater.png";
                break;
            case EColdPressorTestStepType.PostRemoval:
                stepName = EGATStepName.PostRemoval;
                instructions = "GAT.StepRelaxInstruction";
                icon = "/Icons/App.GAT.HandNextToWater.png";
                break;
            // Any value outside the two named cases is treated as the baseline, with the relax
            // instruction and the hand-next-to-water icon.
            case EColdPressorTestStepType.BaseLine:
            default:
                stepName = EGATStepName.StepBaseline;
                instructions = "GAT.StepRelaxInstruction";
                icon = "/Icons/App.GAT.HandNextToWater.png";
                break;
        }

        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = EGATManeuverStepType.TimeControlled,
            StepName = stepName,
            WifiDisplayPage = EWifiPage.Instruction,
            ButtonText = buttonText,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new TimeControlledStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = instructions,
                Icon = icon,
                IsPhysiocalEnabled = true,
                Duration = new SettingsValueMinMax<TimeSpan>(
                    "DurationSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },
            },
        };
    }

    /// <summary>
    /// The flag selects the step type, name, instruction and icon together, so a max-grip step
    /// never carries the controlled-grip name. The fraction range is 0 to 100.
    /// </summary>
    internal static ManeuverStepSettings GetHandGripStep(SettingsBase baseSetting, TimeSpan duration, bool isMaxGrip, int gripForceFraction)
    {
        return new ManeuverStepSettings(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
        {
            StepType = isMaxGrip ? EGATManeuverStepType.MaxGripForce : EGATManeuverStepType.ControlledGripForce,
            StepName = isMaxGrip ? EGATStepName.StepMaxGrip : EGATStepName.StepControlledGrip,
            WifiDisplayPage = EWifiPage.ExhaleFeedback,
            ButtonText = string.Empty,
            BlinkInstructions = false,
            ArmCuffEnable = false,
            ArmCuffStartAtBegin = true,
            StepDetails = new GripForceStepDetails(baseSetting.SettingType, baseSetting.IsProfileSpecific, baseSetting.SupportedApplications)
            {
                Instructions = isMaxGrip ? "GAT.StepMaxGripInstruction" : "GAT.StepControlledGripInstruction",
                Icon = isMaxGrip ? "/Icons/App.GAT.MaxGrip.png" : "/Icons/App.GAT.ControlledGrip.png",
                IsPhysiocalEnabled = true,
                Duration = new SettingsValueMinMax<TimeSpan>(
                    "DurationSec",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = new TimeSpan(0, 0, 5),
                    Max = new TimeSpan(0, 59, 59),
                    Value = duration,
                },

                GripForceFraction = new SettingsValueMinMax<int>(
                    "GripForceFractionPrecent",
                    baseSetting.SettingType,
                    baseSetting.IsProfileSpecific,
                    baseSetting.SupportedApplications)
                {
                    Min = 0,
                    Max = 100,
                    Value = gripForceFraction,
                },
            },
        };
    }

    /// <summary>
    /// Copies only between steps of the same type whose details have the same runtime class, or
    /// when this step has no details yet. It returns whether the step values were copied.
    /// </summary>
    internal bool CopyFrom(ManeuverStepSettings sourceSettings)
    {
        // The base values are copied before any checks, so they change even when the method
        // returns false.
        base.CopyFrom(sourceSettings);
        bool returnValue = false;

        // For example, copying a TimeControlled step into a PressureFeedbackRest step returns
        // false, although both use TimeControlledStepDetails.
        if (sourceSettings.StepType == this.StepType)
        {
            // If both steps have null details, the two null types compare equal and the copy goes
            // ahead.
            if (this.StepDetails == null || sourceSettings.StepDetails?.GetType() == this.StepDetails?.GetType())
            {
                // Assigns through the properties, so CheckEditable applies to each of these
                // values, unlike CopyFrom(SettingsBase).
                this.StepName = sourceSettings.StepName;
                this.WifiDisplayPage = sourceSettings.WifiDisplayPage;
                this.ButtonText = sourceSettings.ButtonText;
                this.BlinkInstructions = sourceSettings.BlinkInstructions;
                this.ArmCuffEnable = sourceSettings.ArmCuffEnable;
                this.ArmCuffStartAtBegin = sourceSettings.ArmCuffStartAtBegin;

                // Empty details are created for this step type so the source's details have a
                // target of the right class.
                if (this.StepDetails == null)
                {
                    this.GenerateStepDetails();
                }

                // A source without details is logged but still counts as a successful copy of the
                // step values.
                if (sourceSettings.StepDetails == null)
                {
                    Logger.Error("ManeuverStepSettings.CopyFrom: sourceSettings.StepDetails was null");
                }
                else
                {
                    this.StepDetails.CopyFrom(sourceSettings.StepDetails);
                }

                returnValue = true;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// This maps each step type to the details class its factory method builds, for example TimeControlled
    /// and PressureFeedbackRest to TimeControlledStepDetails. A type without a case leaves StepDetails
    /// unchanged.
    /// </summary>
    private void GenerateStepDetails()
    {
        // Each call replaces the details with a new, default-valued object through the StepDetails
        // setter, so nothing changes when CheckEditable returns false.
        switch (this.stepType)
        {
            case EGATManeuverStepType.TimeControlled:
            case EGATManeuverStepType.PressureFeedbackRest:
                this.StepDetails = new TimeControlledStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            case EGATManeuverStepType.DrugAdministration:
                this.StepDetails = new DrugAdministrationStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            case EGATManeuverStepType.TiltTable:
                this.StepDetails = new TiltTableStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            case EGATManeuverStepType.SinusMassage:
                this.StepDetails = new SinusMassageStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            // User-controlled and calibration steps share the plain base details, which carry no
            // duration, matching GetStartStep and GetCalibratePressureStep.
            case EGATManeuverStepType.UserControlled:
            case EGATManeuverStepType.CalibratePressure:
                this.StepDetails = new ManeuverStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            case EGATManeuverStepType.ArmCuffMeasuring:
                this.StepDetails = new ArmCuffStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            case EGATManeuverStepType.PressureFeedback:
                this.StepDetails = new PressureFeedbackStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            case EGATManeuverStepType.DeepBreathing:
                this.StepDetails = new DeepBreathingStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;

            // Both grip variants share one details class, so switching between them keeps the
            // details compatible for CopyFrom.
            case EGATManeuverStepType.MaxGripForce:
            case EGATManeuverStepType.ControlledGripForce:
                this.StepDetails = new GripForceStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;
            case EGATManeuverStepType.Stabilize:
                this.StepDetails = new StabilizeStepDetails(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
                break;
        }
    }
}
