/*
 * Holds the settings of one analog output channel: its own id and name, gain, offset, delay, and
 * the id, name and units of the signal it takes its value from. It converts them to and from an
 * "AnalogOutput" XML element. The public setters store a value only when CheckEditable returns
 * true, while the constructors and CopyFrom write fields directly. Parsing uses each current value
 * as the fallback for a missing attribute, and ToString shows the localized full name.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.General.Enums;
using static Jalmetor.NovaScope.General.XmlExtensions;
using static Jalmetor.NovaScope.Settings.Helpers.FactoryStringToLocalizedFactoryString;
using static Jalmetor.NovaScope.Logging.Logger;

namespace Jalmetor.NovaScope.Settings;

public sealed class AnalogOutputSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Written as the Id attribute. Its setter is private, so only the constructors, CopyFrom and
    /// parsing change it.
    /// </summary>
    private ESignalIdentifier analogSignalId;
    private double delay;
    private double gain;
    private double offset;
    /// <summary>
    /// Written to XML as an integer, unlike analogSignalId, which is written as enum text.
    /// </summary>
    private ESignalIdentifier sourceSignalId;
    private string fullName = string.Empty;
    private string sourceSignalName = string.Empty;
    private string sourceSignalUnits = string.Empty;

    #region construction

    /// <summary>
    /// Writes the fields directly, skipping CheckEditable; gain starts at the neutral 1.0, offset
    /// and delay at 0.
    /// </summary>
    public AnalogOutputSettings(ESignalIdentifier signalIdentifier, string name)
        : base(name, ESettingsType.Transient, false, new Collection<EApplication>())
    {
        this.analogSignalId = signalIdentifier;
        this.fullName = name;
        this.gain = 1.0;
    }

    /// <summary>
    /// The base gets an empty name; CopyFrom then fills in the base state and every field.
    /// </summary>
    public AnalogOutputSettings(AnalogOutputSettings other)
        : base(string.Empty, ESettingsType.Transient, false, new Collection<EApplication>())
    {
        this.CopyFrom(other);
    }

    /// <summary>
    /// Used by AnalogIoSettings for outputs under unknown ids. It differs from the named
    /// constructor, which leaves delay at 0, source id at the enum's zero value and source name
    /// empty.
    /// </summary>
    public AnalogOutputSettings()
        : base(string.Empty, ESettingsType.Transient, false, new Collection<EApplication>())
    {
        this.gain = 1.0;
        this.offset = 0.0;
        this.delay = 2.0;
        this.sourceSignalId = ESignalIdentifier.Undefined;
        this.sourceSignalName = "None";
        this.sourceSignalUnits = String.Empty;
    }

    #endregion

    #region properties

    public ESignalIdentifier AnalogSignalId
    {
        get => this.analogSignalId;
        private set
        {
            if (this.analogSignalId != value && this.CheckEditable())
            {
                this.analogSignalId = value;
            }
        }
    }

    private string FullName
    {
        get => this.fullName;
        set
        {
            if (fullName != value && CheckEditable())
            {
                this.fullName = value;
            }
        }
    }

    /// <summary>
    /// No equality test, unlike FullName, so the same value still goes through CheckEditable.
    /// </summary>
    public double Gain
    {
        get => this.gain;
        set
        {
            if (this.CheckEditable())
            {
                this.gain = value;
            }
        }
    }

    public double Offset
    {
        get => this.offset;
        set
        {
            if (this.CheckEditable())
            {
                this.offset = value;
            }
        }
    }

    public double Delay
    {
        get => this.delay;
        set
        {
            if (this.CheckEditable())
            {
                this.delay = value;
            }
        }
    }

    public ESignalIdentifier SourceSignalId
    {
        get => this.sourceSignalId;
        set
        {
            if (this.CheckEditable())
            {
                this.sourceSignalId = value;
            }
        }
    }

    public string SourceSignalName
    {
        get => this.sourceSignalName;
        set
        {
            if (this.CheckEditable())
            {
                this.sourceSignalName = value;
            }
        }
    }

    public string SourceSignalUnits
    {
        get => this.sourceSignalUnits;
        set
        {
            if (this.CheckEditable())
            {
                this.sourceSignalUnits = value;
            }
        }
    }

    /// <summary>
    /// Passes FullName to GetLocalizedFactoryValue under the FullName localizable key.
    /// </summary>
    private string FullDisplayName
    {
        get => GetLocalizedFactoryValue(ELocalizableFactorySetting.FullName, FullName);
    }

    #endregion

    #region Settings implementation

    /// <summary>
    /// settingsToStore is ignored. SourceSignalId is cast to int, so it is stored as a number,
    /// while Id is stored as the enum's text.
    /// </summary>
    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        var settingsNode = new XElement("AnalogOutput");

        settingsNode.Add(new XAttribute("Id", this.AnalogSignalId));
        settingsNode.Add(new XAttribute("Name", this.FullName));
        settingsNode.Add(new XAttribute("Scaling", this.Gain));
        settingsNode.Add(new XAttribute("Offset", this.Offset));
        settingsNode.Add(new XAttribute("Delay_sec", this.Delay));
        settingsNode.Add(new XAttribute("SourceSignalId", (int)this.SourceSignalId));
        settingsNode.Add(new XAttribute("SourceSignalName", this.SourceSignalName));
        settingsNode.Add(new XAttribute("SourceSignalUnits", this.SourceSignalUnits));

        return settingsNode;
    }

    /// <summary>
    /// A null element changes nothing. Id falls back to Undefined, so a missing Id resets the
    /// channel id, while other attributes keep their current values.
    /// </summary>
    public void ParseSettingsNode(XElement settingsRootNode)
    {
        if (settingsRootNode != null)
        {
            AnalogSignalId = settingsRootNode.Attribute("Id").ParseEnum(ESignalIdentifier.Undefined);
            FullName = settingsRootNode.Attribute("Name").ParseString(FullName);
            Gain = settingsRootNode.Attribute("Scaling").ParseDouble(Gain);
            Offset = settingsRootNode.Attribute("Offset").ParseDouble(Offset);
            Delay = settingsRootNode.Attribute("Delay_sec").ParseDouble(Delay);
            // Read as a number and cast back. Example: "5" becomes (ESignalIdentifier)5; the cast
            // does not check that 5 is a defined member.
            SourceSignalId = (ESignalIdentifier) settingsRootNode.Attribute("SourceSignalId").ParseNumber((int)SourceSignalId);
            SourceSignalName = settingsRootNode.Attribute("SourceSignalName").ParseString(SourceSignalName);
            SourceSignalUnits = settingsRootNode.Attribute("SourceSignalUnits").ParseString(SourceSignalUnits, allowWhiteSpace: true);
        }
    }

    /// <summary>
    /// A null argument also fails the type test and throws after logging.
    /// </summary>
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not AnalogOutputSettings analogOutputToCopy)
        {
            Error("AnalogOutputSettings.CopyFrom: settingsToCopy was not AnalogOutputSettings");
            throw new ArgumentException("settingsToCopy was not AnalogOutputSettings");
        }

        base.CopyFrom(analogOutputToCopy);

        // Fields are written directly, so the copy does not depend on CheckEditable.
        this.analogSignalId = analogOutputToCopy.analogSignalId;
        this.fullName = analogOutputToCopy.fullName;
        this.gain = analogOutputToCopy.gain;
        this.offset = analogOutputToCopy.offset;
        this.delay = analogOutputToCopy.delay;
        this.sourceSignalId = analogOutputToCopy.sourceSignalId;
        this.sourceSignalName = analogOutputToCopy.sourceSignalName;
        this.sourceSignalUnits = analogOutputToCopy.sourceSignalUnits;
    }

    public override string ToString() => this.FullDisplayName;

    #endregion
}
