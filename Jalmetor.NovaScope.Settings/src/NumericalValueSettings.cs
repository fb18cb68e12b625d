namespace Jalmetor.NovaScope.Settings
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Linq;

    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.Helpers;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    /// <summary>
    /// Container to store the setting of the numerical values of the main view (display,decimal, offset)
    /// </summary>
    public class NumericalValueSettings : SettingsBase, ISettings
    {
        #region Fields

        /// <summary>
        /// The <see cref="SettingsBaseList{ViewSignalData}"/> instance
        /// </summary>
        private SettingsBaseList<ViewSignalData> numericalValues = new SettingsBaseList<ViewSignalData>("NumericalValues", ESettingsType.Transient);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericalValueSettings"/> class.
        /// </summary>
        /// <param name="name">Name of the settings</param>
        /// <param name="settingType">Setting type defines which XML settings file will be used to store it</param>
        /// <param name="profileSpecific">True if the settings are profile specific</param>
        /// <param name="supportedApps">List of applications supporting by this setting</param>
        public NumericalValueSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericalValueSettings"/> class.
        /// </summary>
        /// <param name="other">Other settings instance</param>
        public NumericalValueSettings(NumericalValueSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.CopyFrom(other);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the values of the Main View numerical overlays
        /// </summary>
        public SettingsBaseList<ViewSignalData> NumericalValues
        {
            get
            {
                return this.numericalValues;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.numericalValues = value;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Create the settings node for the XML file
        /// </summary>
        /// <param name="settingsToStore">Settings to store (verified if the setting shall be stored in the current settings file)</param>
        /// <returns>XElement containing all settings if expected setting matches this setting, null otherwise</returns>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            if (this.SettingType != settingsToStore)
            {
                return null;
            }

            var settingsNode = new XElement(this.GetType().Name);
            foreach (var overlay in this.numericalValues)
            {
                settingsNode.Add(overlay.CreateSettingsShortNode(settingsToStore));
            }
            return settingsNode;
        }

        /// <summary>
        /// Parses the XElement
        /// </summary>
        /// <param name="settingsRootNode">XML node containing all settings - specific settings shall be extracted from that node</param>
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (this.CheckEditable())
            {
                XElement settingsNode = settingsRootNode.Element(this.GetType().Name);
                if (settingsNode != null)
                {
                    this.numericalValues.Clear();
                    foreach (XElement overlayNode in settingsNode.Elements())
                    {
                        ViewSignalData newOverlay = new ViewSignalData();
                        newOverlay.ParseSettingsShortNode(overlayNode);
                        this.numericalValues.Add(newOverlay);
                    }
                }
            }
        }

        /// <summary>
        /// Make a copy of current instance
        /// </summary>
        /// <param name="settingsToCopy">Instance to copy</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            if (settingsToCopy is not NumericalValueSettings numericalValueSettings)
            {
                Logger.Error("NumericalValueSettings.CopyFrom: settingsToCopy was not NumericalValueSettings");
                throw new ArgumentException("NumericalValueSettings was not NumericalValueSettings");
            }

            base.CopyFrom(settingsToCopy);           
            this.numericalValues = new SettingsBaseList<ViewSignalData>(numericalValueSettings.NumericalValues);

        }
        #endregion
    }
}
