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
    #endregion

    /// <summary>
    /// Class for the ViewSignalDataSettings
    /// </summary>
    public class ViewSignalDataSettings : SettingsBase, ISettings
    {
        #region Variables

        /// <summary> ViewSignalDataSettings XNode name </summary>
        private const string ViewSignalDataSettingsXNodeName = "ViewSignalDataSettings";

        /// <summary>Contains the signal data.</summary>
        private SettingsBaseList<ViewSignalData> viewSignalDatas = new SettingsBaseList<ViewSignalData>("ViewSignalDatas", ESettingsType.Transient);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewSignalDataSettings"/> class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="settingType">The settings option of the class</param>
        /// <param name="profileSpecific">Determines whether the settings are profile specific.</param>
        /// <param name="supportedApps">The supported apps.</param>
        public ViewSignalDataSettings(
            string name,
            ESettingsType settingType,
            bool profileSpecific,
            Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            // empty
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewSignalDataSettings"/> class.
        /// </summary>
        /// <param name="other">The other ViewSignalDataSettings.</param>
        public ViewSignalDataSettings(ViewSignalDataSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            // Copying after the base constructor means the new instance takes its signal list from
            // the other instance instead of starting with the empty field default.
            this.CopyFrom(other);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the ViewSignalDatas
        /// </summary>
        /// <returns>List of view signal data</returns>
        public SettingsBaseList<ViewSignalData> ViewSignalDatas 
        { 
            get
            {
                return this.viewSignalDatas; 
            }

            set
            {
                // When CheckEditable refuses, the assignment is dropped silently and the previous
                // list stays in place.
                if (this.CheckEditable())
                {
                    this.viewSignalDatas = value; 
                }
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Create a ViewSignalDataSettings node for this ViewSignalData
        /// </summary>
        /// <returns>Settings node</returns>
        /// <param name="settingsToStore">Requested settings type</param>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            var settingsNode = new XElement(ViewSignalDataSettingsXNodeName);

            // Add each view signal
            foreach (var viewSignal in this.viewSignalDatas)
            {
                settingsNode.Add(viewSignal.CreateSettingsNode(settingsToStore));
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
                // The parser receives the parent node and looks up its own child element, so the
                // root passed in must be the element that contains "ViewSignalDataSettings".
                var settingsNode = settingsRootNode.Element(ViewSignalDataSettingsXNodeName);
                // A missing node leaves the current list untouched instead of clearing it.
                if (settingsNode != null)
                {
                    this.ParseViewSignals(settingsNode);
                }
            }
        }

        /// <summary>
        /// Copy the ViewSignalDataSettings setting values from another ViewSignalDataSettings
        /// </summary>
        /// <param name="settingsToCopy">The settingsToCopy to copy values for</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var other = settingsToCopy as ViewSignalDataSettings;

            // Ensure valid settings
            if (other == null)
            {
                Logger.Error("ViewSignalDataSettings.CopyFrom: settingsToCopy was not ViewSignalDataSettings");
                throw new ArgumentException("ViewSignalDataSettings was not ViewSignalDataSettings");
            }

            // The base values are copied before the list, so the common state is set even if the
            // list copy were to fail.
            base.CopyFrom(settingsToCopy);

            // A new SettingsBaseList is built from the other list, so adding to or removing from
            // one list later does not change the other list.
            this.viewSignalDatas = new SettingsBaseList<ViewSignalData>(other.ViewSignalDatas);
        }

        /// <summary>
        /// Parses the view signals.
        /// </summary>
        /// <param name="settingsNode">The settings node.</param>
        private void ParseViewSignals(XElement settingsNode)
        {
            // Without factory signal settings, nothing is parsed and the existing list is kept as
            // is.
            if (FactorySettings.Instance.SignalFactorySettings != null)
            {
                // get the factory definitions
                var viewSignalDataList = new System.Collections.Generic.List<ViewSignalData>();
                // Only the children of each factory container are definitions; the containers
                // themselves are walked through and are not parsed as signals.
                foreach (XElement container in FactorySettings.Instance.SignalFactorySettings.Elements())
                {
                    foreach (XElement viewSigElement in container.Elements())
                    {
                        var viewSignal = new ViewSignalData();
                        viewSignal.ParseFactorySettings(viewSigElement);
                        viewSignalDataList.Add(viewSignal);
                    }
                }

                // The list is cleared only after the factory definitions are built, so it is
                // emptied only on a run that will refill it.
                this.viewSignalDatas.Clear();

                // parse the mandatory viewsignals
                foreach (var viewSignalSettings in settingsNode.Elements()) 
                {
                    // A missing or unparsable id becomes 0 and is then matched against the factory
                    // list like any other id.
                    var signalId = (ESignalIdentifier)viewSignalSettings.Attribute("id").ParseNumber(0);
                    
                    // A stored signal whose id has no factory definition is skipped, so the user
                    // file can only adjust signals the factory defines.
                    if (viewSignalDataList.Exists(vsd => vsd.SignalId == signalId))
                    {
                        // update local copy
                        var signalData = viewSignalDataList.Find(vsd => vsd.SignalId == signalId);
                        if (signalData == null)
                        {
                            Logger.Error("ViewSignalDataSettings.ParseViewSignals: signalData was null");
                            continue;
                        }

                        // The user node is parsed over the factory object, so any attribute the
                        // user node lacks keeps its factory value.
                        signalData.ParseSettingsNode(viewSignalSettings);

                        // add to the lists
                        this.viewSignalDatas.Add(signalData);
                    }
                }
            }
        }

        #endregion Methods
    }
}
