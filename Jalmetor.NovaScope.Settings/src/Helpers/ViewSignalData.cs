/*
 * Holds the display settings of one signal: names, group, type, visibility, Y range, line and
 * point colours, dash patterns, widths, value format and analog output. ParseFactorySettings fills
 * the identity, grouping and default range from a factory Signal or Algorithm element.
 * ParseSettingsNode and ParseSettingsShortNode then overlay the profile values. CreateSettingsNode
 * and CreateSettingsShortNode write these values back, but only for the Profile settings type.
 * Equality and the hash code depend on SignalId alone. Changes to Range, the line colours and the
 * dash patterns raise PropertyChanged.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;

namespace Jalmetor.NovaScope.Settings.Helpers;
public class ViewSignalData : SettingsBase, SettingsFiles.ISettings, INotifyPropertyChanged {
    /// <summary>
    /// Starting with an empty handler keeps the event non-null, so OnPropertyChanged can raise it
    /// when nothing has subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };
    GraphRange range = new();
    /// <summary>
    /// After ParseFactorySettings this list holds at least one range, because that method falls
    /// back to the current Range when the factory lists none.
    /// </summary>
    public List<GraphRange> AllowedRanges { get; private set; } = [];
    public string CurrentValueFormat { get; private set; } = string.Empty;
    public ViewSignalData() : base(typeof(ViewSignalData).ToString(), SettingsFiles.ESettingsType.Profile, true, new Collection<EApplication>()) {
        // The backing field is assigned directly because the ShortName setter writes to
        // AnalogOutput, which is still null until the last line of this constructor.
        shortName = string.Empty;
        FullName = string.Empty;
        GroupName = string.Empty;
        // GroupId stays -1 until ParseFactorySettings looks the group up.
        GroupId = -1;
        IsGroupExpanded = false;
        SignalType = ESignalType.Waveform;
        SignalVisibility = ESignalVisibility.Always;
        ShowYScale = true;
        SignalId = ESignalIdentifier.Undefined;
        AnalogOutput = new SignalToAnalogOutputSettings(ShortName);
    }
    /// <summary>
    /// Backing fields are copied directly, so no PropertyChanged is raised and Range skips its
    /// validity check. AllowedRanges becomes a new list holding the same elements.
    /// </summary>
    public ViewSignalData(ViewSignalData other) : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) {
        shortName = other.ShortName;
        FullName = other.FullName;
        GroupName = other.GroupName;
        GroupId = other.GroupId;
        IsGroupExpanded = other.IsGroupExpanded;
        SignalType = other.SignalType;
        SignalVisibility = other.SignalVisibility;
        ShowYScale = other.ShowYScale;
        SignalId = other.SignalId;
        range = other.Range;
        AllowedRanges = [.. other.AllowedRanges];
        DrawLines = other.DrawLines;
        lineColorScreen = other.LineColorScreen;
        lineColorPrinter = other.LineColorPrinter;
        DrawPoints = other.DrawPoints;
        PointColorScreen = other.PointColorScreen;
        PointColorPrinter = other.PointColorPrinter;
        // A null dash pattern on the source becomes an empty pattern, so CreateSettingsNode's null
        // checks pass on the copy.
        dashPatternScreen = other.DashPatternScreen != null ? new(other.DashPatternScreen) : new(Array.Empty<double>());
        dashPatternPrinter = other.DashPatternPrinter != null ? new(other.DashPatternPrinter) : new(Array.Empty<double>());
        LineWidth = other.LineWidth;
        MinMaxColorScreen = other.MinMaxColorScreen;
        MinMaxColorPrinter = other.MinMaxColorPrinter;
        MinMaxWidth = other.MinMaxWidth;
        CurrentValueFormat = other.CurrentValueFormat;
        AnalogOutput = other.AnalogOutput;
    }
    string shortName = string.Empty;
        public string ShortName {
        get => shortName;
        // Every new short name is also pushed to AnalogOutput, keeping the two in step; only the
        // parsing methods can change it.
        private set {
            shortName = value;
            AnalogOutput.ShortName = ShortName;
        }
    }
        /// <summary>
        /// The stored factory string is the lookup key, and the matching ELocalizableFactorySetting
        /// category picks the translation table.
        /// </summary>
        public string ShortDisplayName => FactoryStringToLocalizedFactoryString.GetLocalizedFactoryValue(ELocalizableFactorySetting.ShortName, ShortName);
    public string FullName { get; set; }
    public string FullDisplayName => FactoryStringToLocalizedFactoryString.GetLocalizedFactoryValue(ELocalizableFactorySetting.FullName, FullName);
    public string GroupName { get; private set; }
    public string GroupDisplayName => FactoryStringToLocalizedFactoryString.GetLocalizedFactoryValue(ELocalizableFactorySetting.GroupName, GroupName);
    public int GroupId { get; private set; }
    public bool IsGroupExpanded { get; set; }
    public ESignalType SignalType { get; private set; }
    public ESignalVisibility SignalVisibility { get; private set; }
    public bool ShowYScale { get; set; }
    public ESignalIdentifier SignalId { get; private set; }
    public GraphRange Range {
        get => range;
        // Values whose IsValid is false are dropped silently, with no notification, so the
        // previous range stays in place.
        set {
            if (value.IsValid) {
                range = value;
                OnPropertyChanged(nameof(Range));
            }
        }
    }
    public bool DrawLines { get; private set; }
    public Color LineColorScreen {
        get => lineColorScreen;
        set {
            lineColorScreen = value;
            OnPropertyChanged(nameof(LineColorScreen));
        }
    }
    public Color LineColorPrinter {
        get => lineColorPrinter;
        set {
            lineColorPrinter = value;
            OnPropertyChanged(nameof(LineColorPrinter));
        }
    }
    public bool DrawPoints { get; private set; }
    public Color PointColorScreen { get; set; }
    public Color PointColorPrinter { get; set; }
    Color lineColorScreen;
    Color lineColorPrinter;
    DashPattern dashPatternScreen = new(Array.Empty<double>());
    public DashPattern DashPatternScreen {
        get => dashPatternScreen;
        set {
            dashPatternScreen = value;
            OnPropertyChanged(nameof(DashPatternScreen));
        }
    }
    DashPattern dashPatternPrinter = new(Array.Empty<double>());
    public DashPattern DashPatternPrinter {
        get => dashPatternPrinter;
        set {
            dashPatternPrinter = value;
            OnPropertyChanged(nameof(DashPatternPrinter));
        }
    }
    public double LineWidth { get; private set; }
    public Color MinMaxColorScreen { get; set; }
    public Color MinMaxColorPrinter { get; set; }
    public double MinMaxWidth { get; private set; }
    public SignalToAnalogOutputSettings AnalogOutput { get; }
    /// <summary>
    /// True for exactly seven identifiers: ECG I, II, III, aVL, aVR, aVF and C1.
    /// </summary>
    public bool IsEcgSignal =>
        SignalId is ESignalIdentifier.EcgI or ESignalIdentifier.EcgII or ESignalIdentifier.EcgIII
        or ESignalIdentifier.EcgAvl or ESignalIdentifier.EcgAvr or ESignalIdentifier.EcgAvf or ESignalIdentifier.EcgC1;
    /// <summary>
    /// Logs and throws if either dash pattern is null. For any settings type other than Profile it
    /// returns null.
    /// </summary>
    public XElement? CreateSettingsNode(SettingsFiles.ESettingsType settingsToStore) {
        if (DashPatternScreen == null) {
            Logger.Error("DashPatternScreen was null");
            throw new NullReferenceException($"{nameof(ViewSignalData)}.{nameof(CreateSettingsNode)}: {nameof(DashPatternScreen)} was null");
        }
        if (DashPatternPrinter == null) {
            Logger.Error("DashPatternPrinter was null");
            throw new NullReferenceException($"{nameof(ViewSignalData)}.{nameof(CreateSettingsNode)}: {nameof(DashPatternPrinter)} was null");
        }
        XElement? node = null;
        if (settingsToStore == SettingsFiles.ESettingsType.Profile) {
            // FullName, GroupName, SignalType, visibility and the min/max colours are not written.
            // ParseFactorySettings supplies the first four, and ParseSettingsNode rebuilds the
            // min/max colours from the line colours.
            node = new XElement(GetType().Name);
            node.Add(new XAttribute("shortName", ShortName.ToString(CultureInfo.InvariantCulture)));
            // The identifier is written as upper-case hex with a 0x prefix, so a SignalId of 26 is
            // stored as "0x1A"; the parse methods read it back with ParseHexNumber.
            node.Add(new XAttribute("id", "0x" + ((int)SignalId).ToString("X", CultureInfo.InvariantCulture)));
            node.Add(new XAttribute("showScaleY", ShowYScale.ToString(CultureInfo.InvariantCulture)));
            // If this returns null, XElement.Add ignores the null content and the node simply has
            // no range child.
            XElement? rangeNode = Range.CreateSettingsNode(settingsToStore);
            XElement lineColorNode = new("LineColor");
            lineColorNode.Add(new XAttribute("draw", DrawLines.ToString(CultureInfo.InvariantCulture)));
            lineColorNode.Add(new XAttribute("screen", LineColorScreen.ToString(CultureInfo.InvariantCulture)));
            lineColorNode.Add(new XAttribute("printer", LineColorPrinter.ToString(CultureInfo.InvariantCulture)));
            XElement pointColorNode = new("PointColor");
            pointColorNode.Add(new XAttribute("draw", DrawPoints.ToString(CultureInfo.InvariantCulture)));
            pointColorNode.Add(new XAttribute("screen", PointColorScreen.ToString(CultureInfo.InvariantCulture)));
            pointColorNode.Add(new XAttribute("printer", PointColorPrinter.ToString(CultureInfo.InvariantCulture)));
            XElement dashPatternNode = new("DashPattern");
            dashPatternNode.Add(new XAttribute("screen", DashPatternScreen.ToString()));
            dashPatternNode.Add(new XAttribute("printer", DashPatternPrinter.ToString()));
            XElement lineWidthNode = new("LineWidth") { Value = LineWidth.ToString(CultureInfo.InvariantCulture) };
            XElement minMaxWidthNode = new("MinMaxWidth") { Value = MinMaxWidth.ToString(CultureInfo.InvariantCulture) };
            XElement currentValueFormatNode = new("CurrentValueFormat") { Value = CurrentValueFormat.ToString(CultureInfo.InvariantCulture) };
            XElement analogOutputNode = AnalogOutput.CreateSettingsNode();
            node.Add(rangeNode);
            node.Add(lineColorNode);
            node.Add(pointColorNode);
            node.Add(dashPatternNode);
            node.Add(lineWidthNode);
            node.Add(minMaxWidthNode);
            node.Add(currentValueFormatNode);
            node.Add(analogOutputNode);
        }
        return node;
    }
    /// <summary>
    /// Accepts either a parent node or the ViewSignalData node itself. The colour, dash, width,
    /// format and analog output elements are read from the ViewSignalData node, matching what
    /// CreateSettingsNode writes.
    /// </summary>
    public void ParseSettingsNode(XElement? settingsRootNode) {
        if (settingsRootNode != null) {
            // The ViewSignalData child is used when present, otherwise the node itself, so callers
            // can pass either a parent node or the ViewSignalData node.
            XElement rootNode = settingsRootNode.Element(GetType().Name) ?? settingsRootNode;
            ShortName = rootNode.Attribute("shortName").ParseString("ParseFailed");
            SignalId = (ESignalIdentifier)rootNode.Attribute("id").ParseHexNumber(0);
            // The element name is the runtime type name of the current Range with every "2"
            // character removed.
            XElement? rangeNode = rootNode.Element(Range.GetType().Name.Replace("2", string.Empty));
            // Parsing into a fresh GraphRange and assigning it through the setter means an invalid
            // stored range leaves the current Range unchanged.
            GraphRange graphRange = new();
            graphRange.ParseSettingsNode(rangeNode);
            Range = graphRange;
            XElement? lineColorNode = rootNode.Element("LineColor");
            // When LineColor is missing, DrawLines, both line colours and both min/max colours
            // keep their previous values.
            if (lineColorNode != null) {
                DrawLines = lineColorNode.Attribute("draw").ParseBoolean(true);
                LineColorScreen = lineColorNode.Attribute("screen").ParseColor(Colors.Red);
                LineColorPrinter = lineColorNode.Attribute("printer").ParseColor(Colors.Red);
                // Min/max colours are derived rather than stored: the same RGB at half alpha, so
                // opaque red (A 255) gives A 127.
                MinMaxColorScreen = HalfColor(LineColorScreen);
                MinMaxColorPrinter = HalfColor(LineColorPrinter);
            }
            XElement? pointColorNode = rootNode.Element("PointColor");
            if (pointColorNode != null) {
                DrawPoints = pointColorNode.Attribute("draw").ParseBoolean(false);
                // A missing screen or printer attribute makes the point colour copy the line
                // colour. This depends on the line colours being parsed first.
                PointColorScreen = pointColorNode.Attribute("screen") != null ? pointColorNode.Attribute("screen").ParseColor(Colors.Red) : LineColorScreen;
                PointColorPrinter = pointColorNode.Attribute("printer") != null ? pointColorNode.Attribute("printer").ParseColor(Colors.Red) : LineColorPrinter;
            }
            XElement? dashPatternNode = rootNode.Element("DashPattern");
            if (dashPatternNode != null) {
                // The {1, 0} array is handed to ParseDoubleArray for use when the attribute cannot
                // be read.
                DashPatternScreen = new(dashPatternNode.Attribute("screen").ParseDoubleArray(new double[] { 1, 0 }));
                DashPatternPrinter = new(dashPatternNode.Attribute("printer").ParseDoubleArray(new[] { 1.0, 0 }));
            }
            // These three elements are read even when absent; ParseDouble and ParseString are
            // given 1.0, 0.0 and "##0" as their fallbacks.
            LineWidth = rootNode.Element("LineWidth").ParseDouble(1.0);
            MinMaxWidth = rootNode.Element("MinMaxWidth").ParseDouble(0.0);
            CurrentValueFormat = rootNode.Element("CurrentValueFormat").ParseString("##0");
            // In profiles the analog output settings are read from the ViewSignalData node,
            // whereas ParseFactorySettings reads them from DefaultView.
            AnalogOutput.ParseSettingsNode(rootNode);
        }
    }
    /// <summary>
    /// This method looks up the localized abbreviation and its units and returns a List of them.
    /// The abbreviation is stored at index 0 and the units at index 1
    /// </summary>
    public static List<string> AbbreviationToUnits(string abbreviation) => new(2) {
        { LanguageStore.LanguageStore.Instance.GetString(abbreviation, "Abbreviations") },
        { LanguageStore.LanguageStore.Instance.GetString(abbreviation, "AbbreviationUnits")}
    };
    /// <summary>
    /// A null node does nothing. A node without a Signal child must itself be named Signal or
    /// Algorithm, or an ArgumentException is thrown. The identity fields are set before the
    /// DefaultView and SignalGroups checks, so a throw there leaves them already changed.
    /// </summary>
    public void ParseFactorySettings(XElement factorySettingsNode) {
        if (factorySettingsNode != null) {
            XElement? signalNode = factorySettingsNode.Element("Signal") ??
            (factorySettingsNode.Name.LocalName is "Signal" or "Algorithm" ? factorySettingsNode : throw new ArgumentException($"{nameof(ViewSignalData)}.{nameof(ParseFactorySettings)}: {nameof(factorySettingsNode)} local name was not signal or algorithm"));
            SignalId = (ESignalIdentifier)signalNode.Attribute("Id").ParseHexNumber(0);
            FullName = signalNode.Element("FullName").ParseString("ParseFailed");
            // The current ShortName is passed as the fallback, so a factory entry without
            // ShortName keeps the existing name.
            ShortName = signalNode.Element("ShortName").ParseString(ShortName);
            AnalogOutput.Units = signalNode.Element("Units").ParseString(AnalogOutput.Units, true);
            SignalType = signalNode.Element("Type").ParseEnum(ESignalType.Waveform);
            SignalVisibility = signalNode.Element("Visibility").ParseEnum(ESignalVisibility.Always);
            // SysArmCuff is always forced to be visible to all, whatever the factory file says.
            if (SignalId == ESignalIdentifier.SysArmCuff && SignalVisibility != ESignalVisibility.Always) {
                SignalVisibility = ESignalVisibility.Always;
            }
            XElement? defaultViewNode = signalNode.Element("DefaultView");
            if (defaultViewNode == null) {
                Logger.Error($"{nameof(ViewSignalData)}.{nameof(ParseFactorySettings)}: defaultViw was not found");
                throw new NullReferenceException($"{nameof(ViewSignalData)}.{nameof(ParseFactorySettings)}: defaultViw was not found");
            }
            if (FactorySettings.Instance.SignalGroups == null) {
                Logger.Error($"{nameof(ViewSignalData)}.{nameof(ParseFactorySettings)}: FactorySettings.Instance.SignalGroups was null");
                throw new NullReferenceException($"{nameof(ViewSignalData)}.{nameof(ParseFactorySettings)}: FactorySettings.Instance.SignalGroups was null");
            }
            GroupName = defaultViewNode.Element("GroupName").ParseString("ParseFailed");
            // The first Group descendant whose Name attribute equals GroupName by ordinal,
            // case-sensitive comparison is taken. With no match, or no readable Id, GroupId
            // becomes int.MaxValue.
            XElement? groupNode = FactorySettings.Instance.SignalGroups.Descendants("Group")
                .FirstOrDefault(element => element.Attribute("Name").ParseString("Unknown").Equals(GroupName));
            GroupId = (groupNode == null) ? int.MaxValue : groupNode.Attribute("Id").ParseNumber(int.MaxValue);
            IsGroupExpanded = false;
            // Analog output defaults come from DefaultView here; profile parsing later overlays
            // them from the ViewSignalData node.
            AnalogOutput.ParseSettingsNode(defaultViewNode);
            GraphRange graphRange = new();
            graphRange.ParseSettingsNode(defaultViewNode.Element("Range"));
            // Assigned through the setter, so an invalid default range keeps whatever Range
            // already held.
            Range = graphRange;
            List<GraphRange> ranges = [];
            // Every child of Ranges is parsed whatever its element name, and a missing Ranges
            // element gives an empty loop. Entries are added without the IsValid check that the
            // Range setter applies.
            foreach (XElement range in defaultViewNode.Element("Ranges")?.Elements() ?? Array.Empty<XElement>()) {
                graphRange = new();
                graphRange.ParseSettingsNode(range);
                ranges.Add(graphRange);
            }
            // With no listed ranges, the single default Range becomes the only allowed range.
            if (ranges.Count < 1) {
                ranges.Add(Range);
            }
            AllowedRanges = ranges;
        }
    }
    /// <summary>
    /// Two instances with the same SignalId compare equal even when every display setting differs.
    /// The hash is the identifier's integer value, which keeps it consistent with Equals.
    /// </summary>
    public override bool Equals(object? obj) {
        if (obj is null) {
            return false;
        }
        // The as cast yields null for any other type, which the typed overload turns into false.
        return Equals(obj as ViewSignalData);
    }
    public bool Equals(ViewSignalData? other) {
        return other == null ? false : SignalId.Equals(other.SignalId);
    }
    public override int GetHashCode() {
        return (int)SignalId;
    }
    public override string ToString() => $"{ShortDisplayName}, {GroupId.ToString(CultureInfo.InvariantCulture)}, {SignalId}";
    /// <summary>
    /// Only alpha is halved, using integer division; RGB is kept, so A 200 becomes 100 and A 1
    /// becomes 0.
    /// </summary>
    public Color HalfColor(Color color) => new() { A = (byte)(color.A / 2), R = color.R, G = color.G, B = color.B };
    void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    /// <summary>
    /// The compact form holds only shortName, the hex id and showScaleY, and returns null for
    /// non-Profile types.
    /// </summary>
    public XElement? CreateSettingsShortNode(SettingsFiles.ESettingsType settingsToStore) {
        XElement? node = null;
        if (settingsToStore == SettingsFiles.ESettingsType.Profile) {
            node = new XElement(GetType().Name);
            node.Add(new XAttribute("shortName", ShortName.ToString(CultureInfo.InvariantCulture)));
            node.Add(new XAttribute("id", "0x" + ((int)SignalId).ToString("X", CultureInfo.InvariantCulture)));
            node.Add(new XAttribute("showScaleY", ShowYScale.ToString(CultureInfo.InvariantCulture)));
        }
        return node;
    }
    public void ParseSettingsShortNode(XElement? settingsNode) {
        if (settingsNode != null) {
            // Stricter than ParseSettingsNode: a node that neither contains nor is named
            // ViewSignalData throws an ArgumentException. Only shortName and id are read back, not
            // showScaleY.
            XElement? rootNode = settingsNode.Element(GetType().Name) ?? (settingsNode.Name.LocalName == GetType().Name ? settingsNode : throw new ArgumentException($"{nameof(ViewSignalData)}.{nameof(ParseSettingsShortNode)}: {nameof(settingsNode)} local name was not expected name"));
            ShortName = rootNode.Attribute("shortName").ParseString("ParseFailed");
            SignalId = (ESignalIdentifier)rootNode.Attribute("id").ParseHexNumber(0);
        }
    }
}
