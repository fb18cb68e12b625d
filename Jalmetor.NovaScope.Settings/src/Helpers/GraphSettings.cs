/*
 * Holds the display settings for one graph: its signal type, plot strategy, x-scale flag, graph
 * and border backgrounds, marker colours and the list of active signals. These settings are saved
 * to and read from an XML element named after the runtime type. CreateSettingsNode writes
 * attributes first, then child nodes built by each helper. ParseSettingsNode reads them back in
 * the same order, overwriting each field and rebuilding the signal list. The copy constructor
 * builds new helper objects from the source's.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Helpers
{
    /// <summary>
    /// This class contains graph settings
    /// </summary>
    public class GraphSettings : SettingsBase, ISettings
    {
        /// <summary>
        /// Creates profile settings for one signal type. Waveform graphs plot with the Roll strategy
        /// and all other types with Scroll. The x-scale is shown by default.
        /// </summary>
        public GraphSettings(ESignalType signalType)
            : base(typeof(GraphSettings).ToString(), ESettingsType.Profile, true, new Collection<EApplication>())
        {
            SignalList = new SettingsBaseList<ViewSignalData>("ActiveGraphSignals", ESettingsType.Profile);
            BackgroundGraph = new BackgroundInfo();
            BackgroundBorder = new BackgroundInfo();
            Markers = new MarkerInfo(true, System.Windows.Media.Colors.Yellow, System.Windows.Media.Colors.Black);
            RecordingMarkers = new MarkerInfo(true, System.Windows.Media.Colors.LightGray, System.Windows.Media.Colors.LightGray);
            SignalType = signalType;
            // Only Waveform gets Roll; any other value, Unknown included, gets Scroll.
            Strategy = signalType == ESignalType.Waveform ? EGraphPlotStrategy.Roll : EGraphPlotStrategy.Scroll;
            ShowScaleX = true;
        }

        /// <summary>
        /// Builds each helper through its own copy constructor rather than sharing the source's
        /// instances, so changing a copy's marker show flag leaves the source's marker unchanged.
        /// </summary>
        public GraphSettings(GraphSettings other) : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            SignalList = new SettingsBaseList<ViewSignalData>(other.SignalList);
            BackgroundGraph = new BackgroundInfo(other.BackgroundGraph);
            BackgroundBorder = new BackgroundInfo(other.BackgroundBorder);
            Markers = new MarkerInfo(other.Markers);
            RecordingMarkers = new MarkerInfo(other.RecordingMarkers);
            SignalType = other.SignalType;
            Strategy = other.Strategy;
            ShowScaleX = other.ShowScaleX;
        }

        public ESignalType SignalType { get; private set; }

        public EGraphPlotStrategy Strategy { get; set; }

        public bool ShowScaleX { get; private set; }

        public BackgroundInfo BackgroundGraph { get; }
        public BackgroundInfo BackgroundBorder { get; }

        public MarkerInfo Markers { get; }
        public MarkerInfo RecordingMarkers { get; }

        public SettingsBaseList<ViewSignalData> SignalList { get; set; }

        /// <summary>
        /// Gets a value indicating whether any of the active signals is an Ecg.
        /// </summary>
        public bool HasEcgSignals
        {
            get
            {
                // An empty signal list yields false.
                return SignalList.Any(signal => signal.IsEcgSignal);
            }
        }

        #region ISettings Members

        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            // The element is named after the runtime type, and ParseSettingsNode looks for the
            // same name, so saving and loading must happen on the same concrete type.
            var result = new XElement(GetType().Name);
            result.Add(new XAttribute("signalType", SignalType.ToString()));
            result.Add(new XAttribute("strategy", Strategy.ToString()));
            result.Add(new XAttribute("showScaleX", ShowScaleX.ToString()));
            result.Add(BackgroundGraph.CreateSettingsNode(settingsToStore, "BackGroundGraph"));
            result.Add(BackgroundBorder.CreateSettingsNode(settingsToStore, "BackGroundBorder"));

            var signals = new XElement("Signals");
            foreach (var signal in SignalList)
            {
                signals.Add(signal.CreateSettingsShortNode(settingsToStore));
            }
            result.Add(signals);

            // MarkerInfo returns null unless settingsToStore is Profile, and XElement.Add ignores
            // null, so a non-profile save has no Markers or RecordingMarkers children.
            result.Add(Markers.CreateSettingsNode(settingsToStore, "Markers"));
            result.Add(RecordingMarkers.CreateSettingsNode(settingsToStore, "RecordingMarkers"));

            return result;
        }

        public void ParseSettingsNode(XElement settingsRootNode)
        {
            // Accepts either the graph element itself or a parent that contains it; if neither
            // matches, every field keeps its current value.
            var gs = (settingsRootNode.Name.LocalName.Equals(GetType().Name))
                ? settingsRootNode
                : settingsRootNode.Element(GetType().Name);

            if (gs != null)
            {
                // A missing or invalid attribute falls back to a default here. That default can
                // differ from the constructor's: a non-waveform graph read without "strategy" becomes
                // Roll, not Scroll.
                SignalType = gs.Attribute("signalType").ParseEnum(ESignalType.Unknown);
                Strategy = gs.Attribute("strategy").ParseEnum(EGraphPlotStrategy.Roll);
                // A missing flag gives true, which matches the constructor's default.
                ShowScaleX = gs.Attribute("showScaleX").ParseBoolean(true);

                BackgroundGraph.ParseSettingsNode(gs.Element("BackGroundGraph"));
                BackgroundBorder.ParseSettingsNode(gs.Element("BackGroundBorder"));

                // Clearing first makes a load replace the list rather than append to it; a missing
                // Signals element leaves the list empty.
                SignalList.Clear();
                foreach (var ss in gs.Element("Signals")?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    var s = new ViewSignalData();
                    s.ParseSettingsShortNode(ss);
                    SignalList.Add(s);
                }

                // MarkerInfo ignores a null node, so markers missing from the XML, as after a
                // non-profile save, keep their current colours.
                Markers.ParseSettingsNode(gs.Element("Markers"));
                RecordingMarkers.ParseSettingsNode(gs.Element("RecordingMarkers"));
            }
        }

        #endregion

        /// <summary>
        /// Returns the number of active signals.
        /// </summary>
        public int Count() => SignalList.Count;
    }
}
