/*
 * Keeps one registry of named settings sources for the whole process. It loads each source from
 * XML files chosen by settings type, active profile name, selected measurement folder and active
 * application. When a setting changes, it writes the settings file for that setting's type back.
 * The private constructor registers every known setting, and Instance then runs one full load.
 * Loading parses into a copy of each stored setting and passes it to the source with the save
 * handler detached, so reading a file never rewrites it. Any other change to a source raises the
 * public SettingChanged event and saves that setting's file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Crt;
using Jalmetor.NovaScope.Settings.FileVersionConverters;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.His;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using ESettingsType = Jalmetor.NovaScope.Settings.SettingsFiles.ESettingsType;

namespace Jalmetor.NovaScope.Settings
{
    public class SettingsManager
    {
        public event EventHandler SettingChanged = (_, _) => { };

        /// <summary>
        /// Read and written under the double-checked lock in Instance; volatile makes the null
        /// check outside the lock see the stored reference.
        /// </summary>
        private static volatile SettingsManager instance = null;
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Keyed by the Name each created setting reports, not directly by the name argument given
        /// to CreateSetting.
        /// </summary>
        private readonly Dictionary<string, SettingSourceBase> settings = new Dictionary<string, SettingSourceBase>();
        /// <summary>
        /// Empty means files are taken from the normal profile and system locations. A non-empty
        /// value is the measurement folder chosen in SelectMeasurement, and SelectProfile clears it
        /// again.
        /// </summary>
        private string settingsPath = string.Empty;
        private readonly SettingsFileProvider settingsFileProvider;

        private readonly SettingSource<UserProfileSettings> userProfileSettings;

        /// <summary>
        /// Stays false until the first full load ends. Until then, SaveSettingsType may still write
        /// the System file, for example to create it when it is missing.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Registration order matters only where a step reads an earlier setting. RegionalSettings
        /// must exist before it is attached to UnitConverter below. A second setting with the same
        /// Name would make Dictionary.Add throw.
        /// </summary>
        private SettingsManager()
        {

            settingsFileProvider = new SettingsFileProvider();

            CreateSetting<GeneralSystemSettings>(nameof(GeneralSystemSettings), ESettingsType.System, false, new Collection<EApplication>());
            CreateSetting<PortConfigurationSettings>("PortConfigurationSettings", ESettingsType.System, false, new Collection<EApplication>());
            CreateSetting<FanSettings>("FanSettings", ESettingsType.System, false, new Collection<EApplication>());
            CreateSetting<CrtSystemSettings>("CrtSystemSettings", ESettingsType.System, false, new Collection<EApplication> { EApplication.CRT });
            CreateSetting<LiveViewSettings>("LiveViewSettings", ESettingsType.System, false, new Collection<EApplication>());
            CreateSetting<ApplicationConfigSettings>("ApplicationConfigSettings", ESettingsType.System, false, new Collection<EApplication> { EApplication.CRT, EApplication.GAT, EApplication.NovaScope });

            CreateSetting<PrinterSettings>(nameof(PrinterSettings), ESettingsType.Machine, false, new Collection<EApplication>());
            CreateSetting<NetworkSettings>("NetworkSettings", ESettingsType.Machine, false, new Collection<EApplication>());
            CreateSetting<CompanySettings>("CompanySettings", ESettingsType.Machine, false, new Collection<EApplication>());
            CreateSetting<LoginSettings>("LoginSettings", ESettingsType.Machine, false, new Collection<EApplication>());
            CreateSetting<WifiDisplaySettings>("WifiDisplaySettings", ESettingsType.Machine, false, new Collection<EApplication>());
            CreateSetting<Hl7ConnectionSettings>("HL7Settings", ESettingsType.Machine, false, new Collection<EApplication>());

            CreateSetting<DeviceIdentificationResults>("DeviceIdentificationResult", ESettingsType.Instrument, false, new Collection<EApplication>());
            CreateSetting<GeneralInstrumentSettings>("GeneralInstrumentSettings", ESettingsType.Instrument, false, new Collection<EApplication>());
            CreateSetting<UserProfileSettings>("UserProfileSettings", ESettingsType.Instrument, false, new Collection<EApplication>());
            CreateSetting<RegionalSettings>("RegionalSettings", ESettingsType.Instrument, false, new Collection<EApplication>());
           
            // GetSetting throws if RegionalSettings is not registered yet, which is why this call
            // sits right after that registration.
            UnitConverter.Instance.AttachRegionalSettings(this.GetSetting<RegionalSettings>("RegionalSettings"));

            CreateSetting<PatientSettings>("PatientSettings", ESettingsType.Instrument, false, new Collection<EApplication>());
            CreateSetting<EcgMelrotorSettings>("EcgMelrotorSettings", ESettingsType.Instrument, false, new Collection<EApplication>());
            CreateSetting<AnalogIoSettings>("AnalogIOSettings", ESettingsType.Instrument, false, new Collection<EApplication>());
            CreateSetting<LicenseSettings>("LicenseSettings", ESettingsType.Instrument, false, new Collection<EApplication>());

            CreateSetting<CrtProtocolSettings>("CrtProtocolSettings", ESettingsType.Profile, true, new Collection<EApplication> { EApplication.CRT });
            CreateSetting<GATSettings>("GATSettings", ESettingsType.Profile, true, new Collection<EApplication> { EApplication.GAT });
            CreateSetting<FingerCuffSettings>("FingerCuffSettings", ESettingsType.Profile, true, new Collection<EApplication>());
            CreateSetting<WaveformGraphSettings>("WaveformGraphSettings", ESettingsType.Profile, true, new Collection<EApplication> { EApplication.CRT, EApplication.NovaScope, EApplication.GAT });
            CreateSetting<TrendGraphSettings>("TrendGraphSettings", ESettingsType.Profile, true, new Collection<EApplication> { EApplication.CRT, EApplication.NovaScope, EApplication.GAT});
            CreateSetting<FourGraphsForReportSettings>("FourGraphsForReportSettings", ESettingsType.Profile, true, new Collection<EApplication> { EApplication.CRT, EApplication.GAT });
            CreateSetting<NumericalValueSettings>("NumericalValueSettings", ESettingsType.Profile, true, new Collection<EApplication> { EApplication.CRT, EApplication.NovaScope, EApplication.GAT });
            CreateSetting<ViewSignalDataSettings>("ViewSignalDataSettings", ESettingsType.Profile, true, new Collection<EApplication>());
            CreateSetting<MarkerSettings>(nameof(MarkerSettings), ESettingsType.Profile, true, new Collection<EApplication>());
            CreateSetting<MeasurementSettings>(nameof(MeasurementSettings), ESettingsType.Profile, true, new Collection<EApplication>());
            CreateSetting<EncryptionSettings>(nameof(EncryptionSettings), ESettingsType.Profile, true, new Collection<EApplication>());

            CreateSetting<HardwareStatusResults>("HardwareStatusResults", ESettingsType.Transient, false, new Collection<EApplication>());
            CreateSetting<ApplicationStateResults>("ApplicationStateResults", ESettingsType.State, false, new Collection<EApplication>());

            // The indexer throws KeyNotFoundException if UserProfileSettings reported a Name other
            // than this key. A source of another type throws the ArgumentException below.
            var userProfile = settings[nameof(UserProfileSettings)] as SettingSource<UserProfileSettings>;
            if (userProfile == null)
            {
                Logger.Error("SettingsManager.ctor: settings was not SettingSource<UserProfileSettings>");
                throw new ArgumentException($"settings was not SettingSource<UserProfileSettings>");
            }

            userProfileSettings = userProfile;
        }

        /// <summary>
        /// Creation and the first full load both run inside the lock. Callers racing on first
        /// access therefore produce only one instance and one initial load.
        /// </summary>
        public static SettingsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new SettingsManager();
                            instance.LoadAllSettingsTypes();
                        }
                    }
                }

                return instance;
            }
        }

        public string ActiveProfileName
        {
            // The profile name comes from the current UserProfileSettings value. Every profile
            // file lookup during load and save uses it.
            get { return userProfileSettings.Setting.ActiveProfileName; }
        }

        /// <summary>
        /// Starts at the enum's default value until SelectApplication sets it. It picks the child
        /// element that application-specific settings are read from and written to.
        /// </summary>
        public EApplication ActiveApplication { get; private set; }

        /// <summary>
        /// Returns a SettingReference built on the source, not on the current value. An unknown
        /// name throws KeyNotFoundException from the indexer. A known name registered with another
        /// T throws NullReferenceException.
        /// </summary>
        public SettingReference<T> GetSetting<T>(string name) where T : SettingsBase
        {
            var settingSource = settings[name] as SettingSource<T>;
            if (settingSource == null)
            {
                Logger.Error("SettingsManager.GetSetting: settingSource was null");
                throw new NullReferenceException($"SettingsManager.GetSetting: settingSource was null");
            }

            return new SettingReference<T>(settingSource);
        }

        /// <summary>
        /// Returns the current frozen value itself. An unknown name throws KeyNotFoundException. A
        /// type mismatch throws ArgumentException.
        /// </summary>
        public T GetSettingOnly<T>(string name) where T : SettingsBase
        {
            if (settings[name] is not SettingSource<T> settingSource)
            {
                Logger.Error($"SettingsManager.CopyFrom: no setting source found with name {name}");
                throw new ArgumentException($"SettingsManager.CopyFrom: no setting source found with name {name}");
            }
            return settingSource.Setting;
        }

        public bool CopyProfileSettingsTo(string path)
        {
            bool success = false;
            // Copies only when the target folder exists and no measurement folder is selected.
            // Otherwise the method returns false without touching any file.
            if (Directory.Exists(path) && string.IsNullOrEmpty(settingsPath))
            {
                string profileSettingsFile = Path.Combine(FactorySettings.Instance.UserProfilesDirectory, ActiveProfileName, "ProfileSettings.xml");
                string instrumentSettingsFile = Path.Combine(FactorySettings.Instance.SystemDirectory, "InstrumentSettings.xml");

                try
                {
                    // Existing files in the target are overwritten. Only IOException is caught;
                    // other exceptions such as UnauthorizedAccessException reach the caller.
                    File.Copy(profileSettingsFile, Path.Combine(path, "ProfileSettings.xml"), true);
                    File.Copy(instrumentSettingsFile, Path.Combine(path, "InstrumentSettings.xml"), true);
                    success = true;

                }
                catch (IOException exc)
                {
                    Logger.Error("Error while trying to copy profile or instrument Settings to " + path + ": " +
                                 exc.Message);
                    success = false;
                }
            }
            return success;
        }

        public void SelectMeasurement(string measurementPath)
        {
            // Measurement files are converted before anything is read from that folder.
            FileVersionConverter.ConvertAllMeasurements(measurementPath);
            settingsPath = measurementPath;
            // Instrument settings must load first: the NIBP module type read from
            // DeviceIdentificationResult filters the factory settings, and that must happen before
            // the profile settings load.
            LoadSettingsType(ESettingsType.Instrument);
            var nibpmType =
                Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult").NibpmType
                    .ToString();
            FactorySettings.Instance.FilterSignalFactorySettings(nibpmType);
            LoadSettingsType(ESettingsType.Profile);
        }

        public bool SelectProfile(string profileName)
        {
            // Nothing is reloaded when the same profile is already active with no measurement
            // selected.
            if (profileName.Equals(userProfileSettings.Setting.ActiveProfileName) && string.IsNullOrEmpty(settingsPath))
            {
                return true;
            }

            // An unknown or invalid profile returns false and leaves the current state unchanged.
            if (!UserProfileManager.Instance.CheckProfile(profileName))
            {
                return false;
            }

            // Clearing the measurement folder makes the loads below read the normal profile and
            // instrument files again.
            settingsPath = string.Empty;

            // always need to load instrument settings before loading new profile settings
            LoadSettingsType(ESettingsType.Instrument);

            if (profileName != userProfileSettings.Setting.ActiveProfileName)
            {
                // The stored value is frozen, so a copy is taken and ActiveProfileName is set in
                // the initializer before the setter freezes it. The setter also triggers a save of
                // the file for that setting's type.
                var updateSetting = new UserProfileSettings(userProfileSettings.Setting)
                {
                    ActiveProfileName = profileName,
                };
                userProfileSettings.Setting = updateSetting;
            }

            // This runs after ActiveProfileName is updated, so the profile file lookup uses the
            // new profile name.
            LoadSettingsType(ESettingsType.Profile);

            return true;
        }

        public bool SelectApplication(EApplication activeApp)
        {
            // Switching application reloads every loaded type, because application-specific
            // settings come from a different child element. Returns false when the application is
            // already active.
            if (ActiveApplication != activeApp)
            { 
                ActiveApplication = activeApp;
                LoadAllSettingsTypes();
                return true;
            }
            return false;
        }

        public void ReloadSettingsFile(ESettingsType settingsType)
        {
            // The file provider reloads the file content first, so the parse below reads the
            // updated content.
            settingsFileProvider.ReloadFileContent(settingsType);
            LoadSettingsType(settingsType);
        }

        private void CreateSetting<T>(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps) where T : SettingsBase
        {
            // Every settings type registered here needs a public constructor taking exactly
            // (string, ESettingsType, bool, Collection<EApplication>).
            Type[] constructorTypes = { typeof(string), typeof(ESettingsType), typeof(bool), typeof(Collection<EApplication>) };
            ConstructorInfo ci = typeof(T).GetConstructor(constructorTypes);
            if (ci == null)
            {
                Logger.Error($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but constructorInfo was not found");
                throw new NullReferenceException($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but constructorInfo was not found");
            }
            object[] parameters = { name, settingType, profileSpecific, supportedApps };
            T newSetting = ci.Invoke(parameters) as T;
            if (newSetting == null)
            {
                Logger.Error($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but invoking did not result in object");
                throw new NullReferenceException($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but invoking did not result in object");
            }

            SettingSource<T> newSource = new SettingSource<T>(newSetting);
            // Two handlers are attached: one forwards the change to this manager's SettingChanged
            // event, the other writes the setting's file. LoadSettingsType detaches only the
            // second one.
            newSource.SettingChanged += this.OnSettingsChanged;
            newSource.SettingChanged += this.OnSettingsChangedSave;
            settings.Add(newSetting.Name, newSource);
        }

        /// <summary>
        /// Transient is never loaded. Profile loads once before Instrument and again after it, so
        /// the second pass uses the ActiveProfileName just read from the instrument settings.
        /// isLoaded is set only at the end, so missing System files can still be created during
        /// this pass.
        /// </summary>
        private void LoadAllSettingsTypes()
        {
            LoadSettingsType(ESettingsType.System);
            LoadSettingsType(ESettingsType.Machine);
            LoadSettingsType(ESettingsType.Profile);
            LoadSettingsType(ESettingsType.Instrument);
            LoadSettingsType(ESettingsType.Profile);
            LoadSettingsType(ESettingsType.State);
            this.isLoaded = true;
        }

        private void LoadSettingsType(ESettingsType settingsType)
        {
			// Which file is read depends on the type, the active profile name and settingsPath.
			var document = settingsFileProvider.GetSettingsFileContent(settingsType, userProfileSettings.Setting.ActiveProfileName, settingsPath);
            // A missing document or root element leads to the else branch, which writes the
            // current values to create the file. A root with a name other than NovaScopeSettings
            // loads nothing and writes nothing.
            if (document != null && document.Root != null)
			{
				var root = document.Element("NovaScopeSettings");
				if (root != null)
				{
					foreach (var source in settings.Values)
					{
						if (source.SettingAsBase.IsSettingType(settingsType)
							&& source.SettingAsBase is ISettings)
						{
							// The stored value is read-only, so parsing goes into a copy that then
							// replaces the stored value.
							SettingsBase newSetting = source.CreateCopy();
							bool doLoadSetting = false;
							// An application-specific setting is read only when the active
							// application supports it and its child element exists. Otherwise the
							// setting keeps its current value.
							if (newSetting.IsApplicationSpecific)
							{
								if (newSetting.IsApplicationSupported(this.ActiveApplication))
								{
									var activeAppNode = root.Element(this.ActiveApplication.ToString());
									if (activeAppNode != null)
									{
										((ISettings)newSetting).ParseSettingsNode(activeAppNode);
										doLoadSetting = true;
									}
								}
							}
							else
							{
								((ISettings)newSetting).ParseSettingsNode(root);
								doLoadSetting = true;
							}
							if (doLoadSetting)
							{
								// The save handler is detached so that installing a value just
								// read from the file does not write the file back. The forwarding
								// handler stays attached, so SettingChanged still fires for every
								// loaded setting.
								source.SettingChanged -= OnSettingsChangedSave;
								source.SetSetting(newSetting);
								source.SettingChanged += OnSettingsChangedSave;
							}
						}
					}
				}
			}
			else //don't have settings? Need to create them then
			{
				SaveSettingsType(settingsType);
			}
		}

        private void SaveSettingsType(ESettingsType settingsType)
        {
            // Transient settings are never written. The System file is written only before the
            // first full load finishes.
            if (settingsType == ESettingsType.Transient ||
                (settingsType == ESettingsType.System && this.isLoaded))
            {
                return;
            }

            var settingsFile = settingsFileProvider.GetSettingsFile(settingsType, userProfileSettings.Setting.ActiveProfileName, settingsPath);
            var document = settingsFileProvider.GetSettingsFileContent(settingsType, userProfileSettings.Setting.ActiveProfileName, settingsPath);

            // The document is updated in place with the current values and then written to the
            // same file it was read from.
            UpdateXDocument(document, settingsType);
            settingsFile.Write(document);
        }

        /// <summary>
        /// Settings types are flags. A setting carrying several flags is saved under the first one
        /// set, in this order: Transient, State, Profile, Instrument, Machine, System. For example,
        /// Profile together with Instrument gives Profile. A value with no flag gives Transient,
        /// which SaveSettingsType ignores.
        /// </summary>
        private ESettingsType ConvertToSingleType(ESettingsType settingsType)
        {
            if ((settingsType & ESettingsType.Transient) > 0) 
            { 
                return ESettingsType.Transient; 
            }
            if ((settingsType & ESettingsType.State) > 0)
            {
                return ESettingsType.State;
            }
            if ((settingsType & ESettingsType.Profile) > 0)
            {
                return  ESettingsType.Profile;
            }
            if ((settingsType & ESettingsType.Instrument) > 0)
            {
                return ESettingsType.Instrument;
            }
            if ((settingsType & ESettingsType.Machine) > 0)
            {
                return ESettingsType.Machine;
            }
            if ((settingsType & ESettingsType.System) > 0)
            {
                return ESettingsType.System;
            }

            return ESettingsType.Transient;
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            this.SettingChanged(this, EventArgs.Empty);
        }

        private void OnSettingsChangedSave(object sender, EventArgs e)
        {
            // Saving is skipped when the sender is not a settings source or when no profile name
            // is set.
            var source = sender as SettingSourceBase;

            if (source != null && !string.IsNullOrWhiteSpace(userProfileSettings.Setting.ActiveProfileName))
            {
                SaveSettingsType(ConvertToSingleType(source.SettingAsBase.SettingType));
            }
        }

        private void UpdateXDocument(XDocument doc, ESettingsType settingsType)
        {
			// An empty document gets a NovaScopeSettings root so the settings can be written into
			// it.
			if (doc.Root == null)
			{
				doc.Add(new XElement("NovaScopeSettings"));
			}
			var root = doc.Element("NovaScopeSettings");
			if (root == null)
			{
				root = new XElement("NovaScopeSettings");
				doc.Add(root);
			}
			
			// Only settings of the given type that implement ISettings are written. An existing
			// element with the setting's key is removed before the new node is added, so rewritten
			// elements move to the end of their parent.
			foreach (var settingPair in settings)
			{
				
				var settingName = settingPair.Key;
				var settingBase = settingPair.Value.SettingAsBase;

				if (settingBase.IsSettingType(settingsType) && settingBase is ISettings)
				{
					// Application-specific settings are written under a child named after the
					// active application. Settings the active application does not support are
					// left as they are in the file.
					if (settingBase.IsApplicationSpecific)
					{
						if (settingBase.IsApplicationSupported(this.ActiveApplication))
						{
							var appNode = root.Element(this.ActiveApplication.ToString());
							if (appNode == null)
							{
								appNode = new XElement(this.ActiveApplication.ToString());
								root.Add(appNode);
							}

							appNode.Element(settingName)?.Remove();
							appNode.Add(((ISettings)settingBase).CreateSettingsNode(settingsType));
						}
					}
					else
					{
						root.Element(settingName)?.Remove();
						root.Add(((ISettings)settingBase).CreateSettingsNode(settingsType));
					}
				}
			}
		}
    }
}
