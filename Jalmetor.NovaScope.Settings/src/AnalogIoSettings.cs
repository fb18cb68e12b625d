/*
 * Holds the instrument's analog channels: two inputs and eight outputs created by default. Each
 * direction keeps two parallel lists, an id list and a settings list, where index i of the id list
 * names the entry at index i of the settings list. ParseSettingsNode looks each XML child up by
 * Id: a known id updates the entry in place, and an unknown one appends a new entry plus its id to
 * both lists. CreateSettingsNode writes one "AnalogIOSettings" element holding every input and
 * then every output. The parse loops run under a lock with a timeout.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.General.Enums;
using static Jalmetor.NovaScope.General.FactorySettings;
using static Jalmetor.NovaScope.General.XmlExtensions;

namespace Jalmetor.NovaScope.Settings;

public class AnalogIoSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Parallel to AvailableInputs: IndexOf on this list gives the index of the matching entry
    /// there. Ids and entries must always be added together and in the same order.
    /// </summary>
    private readonly SettingsValueTypeList<ESignalIdentifier> inputSettingsId;
    private readonly SettingsValueTypeList<ESignalIdentifier> outputSettingsId;
    /// <summary>
    /// Taken only by the two parse methods. CreateSettingsNode and the list properties do not lock
    /// it.
    /// </summary>
    private readonly object locker = new object();

    public AnalogIoSettings(
        string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps
    )
        : base(name, settingType, profileSpecific, supportedApps)
    {
        this.inputSettingsId = new SettingsValueTypeList<ESignalIdentifier>(name, settingType);
        this.AvailableInputs = new SettingsBaseList<AnalogInputSettings>(name, settingType);

        // Add ESignalIdentifiers to ensure uniqueness
        this.inputSettingsId.Add(ESignalIdentifier.AnaIn1);
        this.inputSettingsId.Add(ESignalIdentifier.AnaIn2);

        // Added in the same order as the ids above, so index 0 is AnaIn1 and index 1 is AnaIn2.
        this.AvailableInputs.Add(new AnalogInputSettings(
            ESignalIdentifier.AnaIn1, "Analog In 1", "Ana In 1"
        ));
        this.AvailableInputs.Add(new AnalogInputSettings(
            ESignalIdentifier.AnaIn2, "Analog In 2", "Ana In 2"
        ));

        this.outputSettingsId = new SettingsValueTypeList<ESignalIdentifier>(name, settingType);
        this.AvailableOutputs = new SettingsBaseList<AnalogOutputSettings>(name, settingType);

        this.outputSettingsId.Add(ESignalIdentifier.AnaOut1);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut2);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut3);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut4);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut5);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut6);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut7);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut8);

        // Same order as outputSettingsId: index k holds AnaOut(k+1).
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut1, "Analog Out 1"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut2, "Analog Out 2"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut3, "Analog Out 3"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut4, "Analog Out 4"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut5, "Analog Out 5"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut6, "Analog Out 6"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut7, "Analog Out 7"
        ));
        this.AvailableOutputs.Add(new AnalogOutputSettings(
            ESignalIdentifier.AnaOut8, "Analog Out 8"
        ));
    }

    /// <summary>
    /// Rebuilds the default id lists and deep-copies entries by position: inputs 0–1 and outputs
    /// 0–7 of other. Entries that other gained during parsing beyond those positions are not
    /// carried over. This relies on other's first entries lining up with the default ids.
    /// </summary>
    public AnalogIoSettings(AnalogIoSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        this.inputSettingsId = new SettingsValueTypeList<ESignalIdentifier>(other.Name, other.SettingType);
        this.AvailableInputs = new SettingsBaseList<AnalogInputSettings>(other.Name, other.SettingType);

        // Add ESignalIdentifiers to ensure uniqueness
        this.inputSettingsId.Add(ESignalIdentifier.AnaIn1);
        this.inputSettingsId.Add(ESignalIdentifier.AnaIn2);

        this.AvailableInputs.Add(new AnalogInputSettings(other.AvailableInputs[0]));
        this.AvailableInputs.Add(new AnalogInputSettings(other.AvailableInputs[1]));

        this.outputSettingsId = new SettingsValueTypeList<ESignalIdentifier>(other.Name, other.SettingType);
        this.AvailableOutputs = new SettingsBaseList<AnalogOutputSettings>(other.Name, other.SettingType);

        // Add ESignalIdentifiers to ensure uniqueness
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut1);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut2);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut3);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut4);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut5);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut6);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut7);
        this.outputSettingsId.Add(ESignalIdentifier.AnaOut8);

        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[0]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[1]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[2]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[3]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[4]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[5]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[6]));
        this.AvailableOutputs.Add(new AnalogOutputSettings(other.AvailableOutputs[7]));
    }

    /// <summary>
    /// A fixed set of selectable input frequencies. Each read builds a new read-only collection.
    /// </summary>
    public static IEnumerable<int> AvailableInputSampleFrequencies
    {
        get => new ReadOnlyCollection<int>(new[] { 0, 10, 20, 50, 100, 200, 500 });
    }

    public SettingsBaseList<AnalogInputSettings> AvailableInputs { get; }

    public SettingsBaseList<AnalogOutputSettings> AvailableOutputs { get; }

    /// <summary>
    /// For any other settings type an empty AnalogIOSettings element is returned instead of the
    /// real node.
    /// </summary>
    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        if (settingsToStore != SettingType)
        {
            return new XElement("AnalogIOSettings");
        }

        return CreateSettingsNode();
    }

    /// <summary>
    /// settingsRootNode must not be null, because Element is called on it directly. Inputs are
    /// parsed before outputs, and each takes the lock separately.
    /// </summary>
    public void ParseSettingsNode(XElement settingsRootNode)
    {
        XElement settingsAnalogIo = settingsRootNode.Element("AnalogIOSettings");

        if (settingsAnalogIo != null)
        {
            ParseSettingsAnalogIn(settingsAnalogIo);
            ParseSettingsAnalogOut(settingsAnalogIo);
        }
    }

    /// <summary>
    /// Children are asked for Instrument, although both child types ignore the argument.
    /// </summary>
    private XElement CreateSettingsNode()
    {
        var settingsNode = new XElement("AnalogIOSettings");

        foreach (AnalogInputSettings settings in this.AvailableInputs)
        {
            settingsNode.Add(settings.CreateSettingsNode(ESettingsType.Instrument));
        }

        foreach (AnalogOutputSettings settings in this.AvailableOutputs)
        {
            settingsNode.Add(settings.CreateSettingsNode(ESettingsType.Instrument));
        }

        return settingsNode;
    }

    private void ParseSettingsAnalogIn(XElement settingsAnalogIo)
    {
        // If the lock is not obtained within LockTimeout, no input is parsed and nothing is
        // reported.
        if (Monitor.TryEnter(locker, FactorySettings.LockTimeout))
        {
            try
            {
                IEnumerable<XElement> analogInputElements = settingsAnalogIo?.Elements("AnalogInput")
                                                            ?? Array.Empty<XElement>();
                foreach (XElement analogInputElement in analogInputElements)
                {
                    ESignalIdentifier analogInputSignalId =
                        analogInputElement.Attribute("Id").ParseEnum(ESignalIdentifier.Undefined);

                    // Example: Id="AnaIn2" gives index 1, so AvailableInputs[1] is updated in
                    // place.
                    int analogInputListIndex = this.inputSettingsId.IndexOf(analogInputSignalId);

                    AnalogInputSettings analogInput;
                    // A missing Id parses as Undefined and is appended like any unknown id. A
                    // later element with the same id then finds that entry and updates it instead
                    // of adding another.
                    if (analogInputListIndex >= 0)
                    {
                        analogInput = this.AvailableInputs[analogInputListIndex];
                    }
                    else
                    {
                        analogInput = new AnalogInputSettings();
                        // The id and the entry are appended together to keep both lists aligned.
                        this.inputSettingsId.Add(analogInputSignalId);
                        this.AvailableInputs.Add(analogInput);
                    }

                    // The child's own parse sets its SignalIdentifier from the same Id attribute.
                    analogInput.ParseSettingsNode(analogInputElement);
                }
            }
            finally
            {
                // Released in finally, so an exception while parsing still frees the lock.
                Monitor.Exit(locker);
            }
        }
    }

    private void ParseSettingsAnalogOut(XElement settingsAnalogIo)
    {
        // Same scheme as the input parse, applied to "AnalogOutput" elements and the output lists.
        // A timed-out lock silently skips the outputs.
        if (Monitor.TryEnter(locker, FactorySettings.LockTimeout))
        {
            try
            {
                IEnumerable<XElement> analogOutputElements = settingsAnalogIo?.Elements("AnalogOutput")
                                                             ?? Array.Empty<XElement>();
                foreach (XElement analogOutputElement in analogOutputElements)
                {
                    ESignalIdentifier analogOutputSignalId =
                        analogOutputElement.Attribute("Id").ParseEnum(ESignalIdentifier.Undefined);

                    // Example: Id="AnaOut3" gives index 2, so AvailableOutputs[2] is updated.
                    int analogOutputListIndex = this.outputSettingsId.IndexOf(analogOutputSignalId);

                    AnalogOutputSettings analogOutput;
                    if (analogOutputListIndex >= 0)
                    {
                        analogOutput = this.AvailableOutputs[analogOutputListIndex];
                    }
                    else
                    {
                        analogOutput = new AnalogOutputSettings();
                        this.outputSettingsId.Add(analogOutputSignalId);
                        this.AvailableOutputs.Add(analogOutput);
                    }

                    analogOutput.ParseSettingsNode(analogOutputElement);
                }
            }
            finally
            {
                Monitor.Exit(locker);
            }
        }
    }
}
