/*
 * Holds the settings of one analog input channel (signal id, names, units, gain, offset, sample
 * frequency) and converts them to and from an "AnalogInput" XML element. The property setters
 * store a value only when CheckEditable returns true, while the field-writing constructor paths
 * and CopyFrom bypass that check. ParseSettingsNode assigns through the setters and uses each
 * property's current value as the fallback for a missing or unparsable attribute. ToString shows
 * the localized form of the full name.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.General.Enums;
using static Jalmetor.NovaScope.General.XmlExtensions;
using static Jalmetor.NovaScope.Settings.Helpers.FactoryStringToLocalizedFactoryString;
using static Jalmetor.NovaScope.Logging.Logger;

namespace Jalmetor.NovaScope.Settings;

public sealed class AnalogInputSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Written to and read from the XML "Scaling" attribute.
    /// </summary>
    private double gain;
    private double offset;
    private int sampleFrequency;
    private ESignalIdentifier signalIdentifier;
    private string fullName = string.Empty;
    private string shortDisplayName = string.Empty;
    private string units = string.Empty;

    // Constructor used to create predetermined AnalogInputs
    public AnalogInputSettings(ESignalIdentifier signalIdentifier, string name, string shortDisplayName)
        : base(name, ESettingsType.Transient, false, new Collection<EApplication>())
    {
        // These assignments go through the setters, so they take effect only if CheckEditable
        // returns true for the freshly built instance; gain, by contrast, is written straight to
        // the field.
        this.SignalIdentifier = signalIdentifier;
        this.FullName = name;
        this.ShortDisplayName = shortDisplayName;
        this.gain = 1.0;
    }

    /// <summary>
    /// The base gets an empty name first; CopyFrom then overwrites the base state and every field
    /// from other.
    /// </summary>
    public AnalogInputSettings(AnalogInputSettings other)
        : base(string.Empty, ESettingsType.Transient, false, new Collection<EApplication>())
    {
        this.CopyFrom(other);
    }

    /// <summary>
    /// Used by AnalogIoSettings for inputs found in XML under an unknown id. Sample frequency and
    /// signal id stay at their zero defaults until parsing fills them in.
    /// </summary>
    public AnalogInputSettings()
        : base(string.Empty, ESettingsType.Transient, false, new Collection<EApplication>())
    {
        this.gain = 1.0;
        this.offset = 0.0;
    }

    public ESignalIdentifier SignalIdentifier
    {
        get => this.signalIdentifier;
        set
        {
            if (this.signalIdentifier != value && this.CheckEditable())
            {
                this.signalIdentifier = value;
            }
        }
    }

    /// <summary>
    /// Private, so it can be set only by the constructor and by parsing; the UI sees it through
    /// ToString.
    /// </summary>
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

    public string ShortDisplayName
    {
        get => this.shortDisplayName;
        set
        {
            if (shortDisplayName != value && CheckEditable())
            {
                this.shortDisplayName = value;
            }
        }
    }

    public string Units
    {
        get => this.units;
        set
        {
            if (units != value && CheckEditable())
            {
                this.units = value;
            }
        }
    }

    /// <summary>
    /// Unlike the string setters, there is no equality test, so writing the same value still calls
    /// CheckEditable.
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

    public int SampleFrequency
    {
        get => this.sampleFrequency;
        set
        {
            if (sampleFrequency != value && this.CheckEditable())
            {
                this.sampleFrequency = value;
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

    /// <summary>
    /// settingsToStore is ignored, so the element is always produced. The Id attribute holds the
    /// enum's text.
    /// </summary>
    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        var settingsNode = new XElement("AnalogInput");

        settingsNode.Add(new XAttribute("Id", this.SignalIdentifier));
        settingsNode.Add(new XAttribute("Name", this.FullName));
        settingsNode.Add(new XAttribute("ShortName", this.ShortDisplayName));
        settingsNode.Add(new XAttribute("Units", this.Units));
        settingsNode.Add(new XAttribute("Scaling", this.gain));
        settingsNode.Add(new XAttribute("Offset", this.offset));
        settingsNode.Add(new XAttribute("SampleFreq", this.SampleFrequency));

        return settingsNode;
    }

    /// <summary>
    /// A null element changes nothing. Id falls back to Undefined rather than to its current value,
    /// so an element without a usable Id resets the identifier. Units is parsed with
    /// allowWhiteSpace set, unlike the name attributes.
    /// </summary>
    public void ParseSettingsNode(XElement settingsRootNode)
    {
        if (settingsRootNode != null)
        {
            SignalIdentifier = settingsRootNode.Attribute("Id").ParseEnum(ESignalIdentifier.Undefined);
            FullName = settingsRootNode.Attribute("Name").ParseString(FullName);
            ShortDisplayName = settingsRootNode.Attribute("ShortName").ParseString(ShortDisplayName);
            Units = settingsRootNode.Attribute("Units").ParseString(Units, allowWhiteSpace: true);
            Gain = settingsRootNode.Attribute("Scaling").ParseDouble(Gain);
            Offset = settingsRootNode.Attribute("Offset").ParseDouble(Offset);
            SampleFrequency = settingsRootNode.Attribute("SampleFreq").ParseNumber(SampleFrequency);
        }
    }

    /// <summary>
    /// A null argument also fails the type test, so it is logged and throws ArgumentException as
    /// well.
    /// </summary>
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not AnalogInputSettings analogInputToCopy)
        {
            Error("AnalogInputSettings.CopyFrom: settingsToCopy was not AnalogInputSettings");
            throw new ArgumentException("settingsToCopy was not AnalogInputSettings");
        }

        base.CopyFrom(analogInputToCopy);

        // Fields are written directly, so the copy does not depend on CheckEditable.
        this.signalIdentifier = analogInputToCopy.signalIdentifier;
        this.fullName = analogInputToCopy.fullName;
        this.shortDisplayName = analogInputToCopy.shortDisplayName;
        this.units = analogInputToCopy.units;
        this.gain = analogInputToCopy.gain;
        this.offset = analogInputToCopy.offset;
        this.sampleFrequency = analogInputToCopy.sampleFrequency;
    }

    public override string ToString() => this.FullDisplayName;
}
