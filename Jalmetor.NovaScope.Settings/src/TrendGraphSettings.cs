namespace Jalmetor.NovaScope.Settings
{
    #region Namespaces

    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.Helpers;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    #endregion Namespaces

    /// <summary>
    /// Class for the TrendGraphSettings: the trend graphs of the measurement view, the trend
    /// counterpart of <see cref="WaveformGraphSettings"/>.
    /// </summary>
    public class TrendGraphSettings : SettingsBase, ISettings
    {
        #region Variables

        /// <summary>Contains the graphs.</summary>
        private SettingsBaseList<GraphSettings> trendGraphs = new SettingsBaseList<GraphSettings>("TrendGraphs", ESettingsType.Transient);

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TrendGraphSettings"/> class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="settingType">The settings option of the class</param>
        /// <param name="profileSpecific">Determines whether the settings are profile specific.</param>
        /// <param name="supportedApps">The supported apps.</param>
        public TrendGraphSettings(
            string name,
            ESettingsType settingType,
            bool profileSpecific,
            Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            // empty
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrendGraphSettings"/> class.
        /// </summary>
        /// <param name="other">The other TrendGraphSettings.</param>
        public TrendGraphSettings(TrendGraphSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.CopyFrom(other);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Sets the TrendGraphs
        /// </summary>
        /// <returns>List of signal graphs</returns>
        public SettingsBaseList<GraphSettings> TrendGraphs
        {
            get
            {
                return this.trendGraphs;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.trendGraphs = value;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Create a Settings node for the TrendGraphSettings
        /// </summary>
        /// <returns>Settings node</returns>
        /// <param name="settingsToStore">Requested settings type</param>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            var settingsNode = new XElement(this.GetType().Name);

            foreach (GraphSettings graphSetting in this.trendGraphs)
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
                    this.trendGraphs.Clear();

                    foreach (XElement graphNode in settingsNode.Elements(typeof(GraphSettings).Name))
                    {
                        var setting = new GraphSettings(ESignalType.Unknown);
                        setting.ParseSettingsNode(graphNode);
                        this.trendGraphs.Add(setting);
                    }
                }
            }
        }

        /// <summary>
        /// Copy the trend settings from other trend settings
        /// </summary>
        /// <param name="settingsToCopy">The other trend settings</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var other = settingsToCopy as TrendGraphSettings;

            // Ensure valid settings
            if (other == null)
            {
                Logger.Error("TrendGraphSettings.CopyFrom: settingsToCopy was not TrendGraphSettings");
                throw new ArgumentException("TrendGraphSettings was not TrendGraphSettings");
            }

            base.CopyFrom(settingsToCopy);

            this.trendGraphs = new SettingsBaseList<GraphSettings>(other.TrendGraphs);
        }

        #endregion Methods
    }
}
