namespace Jalmetor.NovaScope.Settings
{
    #region Namespaces

    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.Helpers;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    #endregion Namespaces

    /// <summary>
    /// Class for the WaveformGraphSettings
    /// </summary>
    public class WaveformGraphSettings : SettingsBase, ISettings
    {
        #region Variables

        /// <summary> Horizontal Range XNode base name </summary>
        private const string HorizontalRangeConfigXNodeName = "HorizontalRangeConfig";

        /// <summary> Bool has EGC graphs</summary>
        private bool? hasEcgSignals = null;

        /// <summary> 15 sec roll time</summary>
        private double rollTime = DefaultTimeInSeconds;

        /// <summary> 25mm/s trace speed</summary>
        private double traceSpeed = DefaultTraceSpeed;

        /// <summary>Contains the signal data.</summary>
        private SettingsBaseList<GraphSettings> waveformGraphs = new SettingsBaseList<GraphSettings>("WaveformGraphs", ESettingsType.Transient);

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveformGraphSettings"/> class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="settingType">The settings option of the class</param>
        /// <param name="profileSpecific">Determines whether the settings are profile specific.</param>
        /// <param name="supportedApps">The supported apps.</param>
        public WaveformGraphSettings(
            string name,
            ESettingsType settingType,
            bool profileSpecific,
            Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            // empty
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveformGraphSettings"/> class.
        /// </summary>
        /// <param name="other">The other WaveformGraphSettings.</param>
        public WaveformGraphSettings(WaveformGraphSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            // Setting the type through CopyFrom runs the RollTime or TraceSpeed setter, which sets
            // the inactive value to -1.
            this.CopyFrom(other);
        }
        #endregion Constructors

        #region Properties

        public const double DefaultTraceSpeed = 25.0;

        public const double DefaultTimeInSeconds = 15.0;

        /// <summary>
        /// Gets the Horizontal Range Config Type used: speed or time
        /// </summary>
        public EHorRangeConfigType HorizontalRangeConfigType { get; private set; }


        /// <summary>
        /// Sets the roll time 
        /// </summary>
        public double RollTime
        {
            get
            {
                // Only the value of the active mode is returned; the other mode returns -1, so
                // callers must check HorizontalRangeConfigType or test for -1.
                if (this.HorizontalRangeConfigType == EHorRangeConfigType.TimeInSeconds)
                {
                    return this.rollTime;
                }

                // Time is invalid
                return -1.0;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.rollTime = value;

                    // Setting a roll time switches the mode to TimeInSeconds and sets the speed to -1, so
                    // exactly one of the two values is meaningful at a time.
                    this.HorizontalRangeConfigType = EHorRangeConfigType.TimeInSeconds;
                    this.traceSpeed = -1;
                }
            }
        }

        /// <summary>
        /// Sets the trace speed
        /// </summary>
        public double TraceSpeed
        {
            get
            {
                if (this.HorizontalRangeConfigType == EHorRangeConfigType.TraceSpeed)
                {
                    return this.traceSpeed;
                }

                // Speed is invalid
                return -1.0;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.traceSpeed = value;

                    // Setting a speed switches the mode to TraceSpeed and sets the roll time to -1,
                    // which mirrors RollTime.
                    this.HorizontalRangeConfigType = EHorRangeConfigType.TraceSpeed;
                    this.rollTime = -1;
                }
            }
        }

        /// <summary>
        /// Sets the WaveformGraphs
        /// </summary>
        /// <returns>List of signal graphs</returns>
        public SettingsBaseList<GraphSettings> WaveformGraphs
        {
            get
            {
                return this.waveformGraphs;
            }

            set 
            {
                if (this.CheckEditable())
                {
                    this.waveformGraphs = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the settings contain ECG signals.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has ECG signals; otherwise, <c>false</c>.
        /// </value>
        public bool HasEcgSignals
        {
            get
            {
                // The cached flag is recomputed whenever HasChanges is set, so it is recomputed on
                // every read until the pending changes are cleared.
                if (!this.hasEcgSignals.HasValue || this.HasChanges)
                {
                    this.hasEcgSignals = false;
                    foreach (GraphSettings graphSetting in this.WaveformGraphs)
                    {
                        if (graphSetting.HasEcgSignals)
                        {
                            // once an ECG signal has been found we are done
                            this.hasEcgSignals = true;
                            break;
                        }
                    }
                }

                return this.hasEcgSignals.Value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Create a Settings node for the WaveformGraphSettings
        /// </summary>
        /// <returns>Settings node</returns>
        /// <param name="settingsToStore">Requested settings type</param>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            // The element name comes from the runtime type, so a subclass writes and reads under
            // its own name, and renaming the class makes older files unreadable.
            var settingsNode = new XElement(this.GetType().Name);

            var horRangeSettingsNode = new XElement(HorizontalRangeConfigXNodeName);
            horRangeSettingsNode.Add(new XAttribute("type", this.HorizontalRangeConfigType));
            switch (this.HorizontalRangeConfigType)
            {
                case EHorRangeConfigType.TraceSpeed:
                    // Only the value of the active mode is written, under a single "value"
                    // attribute; the "type" attribute tells the reader how to interpret it.
                    horRangeSettingsNode.Add(new XAttribute("value", this.traceSpeed));
                    break;
                case EHorRangeConfigType.TimeInSeconds:
                    horRangeSettingsNode.Add(new XAttribute("value", this.rollTime));
                    break;
                default:
                    horRangeSettingsNode.Add(new XAttribute("value", 0));
                    break;
            }

            settingsNode.Add(horRangeSettingsNode);

            // Add waveformGraphs
            foreach (GraphSettings graphSetting in this.waveformGraphs)
            {
                settingsNode.Add(graphSetting.CreateSettingsNode(settingsToStore));
            }

            return settingsNode;
        }

        /// <summary>
        /// Parse settings from a XML node
        /// </summary>
        /// <param name="settingsRootNode">Settings node to parse from</param>
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (this.CheckEditable())
            {
                var settingsNode = settingsRootNode.Element(this.GetType().Name);
                if (settingsNode != null)
                {
                    // The range is parsed before the graphs, and a missing range node leaves the
                    // current mode and values unchanged.
                    this.ParseHorRangeConfig(settingsNode.Element(HorizontalRangeConfigXNodeName));
                    this.ParseGraphContainer(settingsNode);
                }
            }
        }

        /// <summary>
        /// Copy the waveform settings from another waveform
        /// </summary>
        /// <param name="settingsToCopy">The other waveform settings</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var other = settingsToCopy as WaveformGraphSettings;

            // Ensure valid settings
            if (other == null)
            {
                Logger.Error("WaveformGraphSettings.CopyFrom: settingsToCopy was not WaveformGraphSettings");
                throw new ArgumentException("WaveformGraphSettings was not WaveformGraphSettings");
            }

            base.CopyFrom(settingsToCopy);

            this.HorizontalRangeConfigType = other.HorizontalRangeConfigType;
            if (this.HorizontalRangeConfigType == EHorRangeConfigType.TimeInSeconds)
            {
                // The getters return -1 for the inactive mode, so the value is read according to
                // the copied type and then assigned through the matching setter.
                this.RollTime = other.RollTime;
            }
            else
            {
                this.TraceSpeed = other.TraceSpeed;
            }

            this.waveformGraphs = new SettingsBaseList<GraphSettings>(other.WaveformGraphs);
        }

        /// <summary>
        /// Parse the horizontal range configuration.
        /// </summary>
        /// <param name="settingsNode">The settings node to be parsed.</param>
        private void ParseHorRangeConfig(XElement settingsNode)
        {
            if (settingsNode != null)
            {
                var type = settingsNode.Attribute("type").ParseEnum(EHorRangeConfigType.TraceSpeed);
                // A missing value falls back to 25 even when the type is TimeInSeconds, which would give a
                // 25 second roll time.
                var val = settingsNode.Attribute("value").ParseDouble(WaveformGraphSettings.DefaultTraceSpeed);
                switch (type)
                {
                    case EHorRangeConfigType.TraceSpeed:
                        this.TraceSpeed = val;
                        break;
                    case EHorRangeConfigType.TimeInSeconds:
                        this.RollTime = val;
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the graph settings.
        /// </summary>
        /// <param name="settingsNode">The settings node.</param>
        private void ParseGraphContainer(XElement settingsNode)
        {
            // Only children named like GraphSettings become graphs; the HorizontalRangeConfig
            // sibling and any other child are ignored.
            this.waveformGraphs.Clear();

            foreach (XElement graphNode in settingsNode.Elements())
            {
                if (graphNode.Name.LocalName == typeof(GraphSettings).Name)
                {
                    // The graph starts with an Unknown signal type, and ParseSettingsNode is
                    // expected to fill in the real type from the node.
                    var setting = new GraphSettings(ESignalType.Unknown);
                    setting.ParseSettingsNode(graphNode);
                    this.waveformGraphs.Add(setting);
                }
            }
        }
        #endregion Methods
    }
}
