/*
 * Reports a device's serial number, hardware configuration, COM ports and NibpmType by delegating
 * every read to one ConfigurationSettings object, and adds the running version from
 * VersionInformation. That object comes from ConfigurationSettings.Load in the constructor.
 * ParseSettingsNode replaces it with values from XML attributes and falls back to Load again when
 * the element is missing or the parsed data is not valid. CreateSettingsNode writes five
 * attributes, but parsing reads only four of them back, because the version is always taken live.
 * The getters dereference the object without a check, so both constructors fill it before any
 * getter can run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public class DeviceIdentificationResults : SettingsBase, ISettings
    {
        /// <summary>
        /// Every getter reads this one object. LoadDefaultSettings, ParseSettingsNode and CopyFrom
        /// each replace it with a new instance instead of editing it in place.
        /// </summary>
        ConfigurationSettings configurationSettings;
        //----------------------------------------------------------------------------------
        public DeviceIdentificationResults(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            configurationSettings = null;
            // If Load throws, LoadDefaultSettings uses an empty ConfigurationSettings instead, so
            // construction still completes.
            LoadDefaultSettings();
        }

        //----------------------------------------------------------------------------------
        public DeviceIdentificationResults(DeviceIdentificationResults other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            configurationSettings = null;
            CopyFrom(other);
        }

        //----------------------------------------------------------------------------------
        public string NovaScopeVersion
        {
            get
            {
                // Always reports the running version rather than a stored one, which is why
                // ParseSettingsNode does not read the NovaScopeVersion attribute.
                return VersionInformation.Version;
            }
        }

        //----------------------------------------------------------------------------------
        public string SerialNumber
        {
            get
            {
                return configurationSettings.SerialNumber;
            }
        }

        //----------------------------------------------------------------------------------
        public string ExternalComPort
        {
            get
            {
                return configurationSettings.ExternalComPort;
            }
        }

        //----------------------------------------------------------------------------------
        public string HardwareConfigurationNumber
        {
            get
            {
                return configurationSettings.HardwareConfigurationNumber;
            }
        }

        //----------------------------------------------------------------------------------
        public EHardwareModule HardwareConfiguration
        {
            get
            {
                return configurationSettings.HardwareConfiguration;
            }
        }

        //----------------------------------------------------------------------------------
        public string LocalizedHardwareConfiguration 
        {
            get
            {
                // Splits the enum's text on ", ", looks up each part in the LanguageStore under
                // the "ExportData.HWConfig" context, and joins the results with ", ". When
                // ToString yields several names, as it does for a combined [Flags] value, the text
                // "First, Second" becomes two lookups. A single name gives a one-item array.
                var localizedHardwareArray = Array.ConvertAll(
                    HardwareConfiguration.ToString().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries),
                    delegate(string originalHw) { return LanguageStore.LanguageStore.Instance.GetString(originalHw, "ExportData.HWConfig"); });
                
                return String.Join(", ", localizedHardwareArray);
            }
        }

        //----------------------------------------------------------------------------------
        public ENibpmHwType NibpmType
        {
            get
            {
                return configurationSettings.NibpmType;
            }
        }

        //----------------------------------------------------------------------------------
        public bool IsRunningOnPc
        {
            get
            {
                return configurationSettings.IsRunningOnPc;
            }
        }

        //----------------------------------------------------------------------------------
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement settingsNode = null;

            if (SettingType == settingsToStore)
            {
                settingsNode = new XElement(Name);
                // Attribute names come from PropertyNames.ToString, so renaming an enum member
                // changes the stored file format.
                settingsNode.Add(new XAttribute(PropertyNames.SerialNumber.ToString(), configurationSettings.SerialNumber));
                settingsNode.Add(new XAttribute(PropertyNames.HardwareConfigurationNumber.ToString(), configurationSettings.HardwareConfigurationNumber));
                // The version is stored for reference only; ParseSettingsNode never reads it back.
                settingsNode.Add(new XAttribute(PropertyNames.NovaScopeVersion.ToString(), NovaScopeVersion));
                // The touch-screen port is written and parsed but has no getter on this class.
                settingsNode.Add(new XAttribute(PropertyNames.TouchScreenCOMPort.ToString(), configurationSettings.TouchScreenComPort));
                settingsNode.Add(new XAttribute(PropertyNames.ExternalCOMPort.ToString(), configurationSettings.ExternalComPort));
            }

            return settingsNode;
        }

        //----------------------------------------------------------------------------------
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            //To prevent different serial numbers between NovaScopes if file hasn't been stored yet.
            if (FactorySettings.Instance.IsNovaScopeApplication)
                return;

            // Nothing changes when CheckEditable returns false, not even the fallback to defaults.
            if (CheckEditable())
            {
                settingsRootNode = settingsRootNode?.Element(Name);
                if (settingsRootNode != null)
                {
                    // A fresh object supplies its own initial values as fallbacks, so a missing
                    // attribute takes the ConfigurationSettings default, not the value loaded
                    // before.
                    configurationSettings = new ConfigurationSettings();
                    configurationSettings.SerialNumber = settingsRootNode.Attribute(PropertyNames.SerialNumber.ToString()).ParseString(configurationSettings.SerialNumber);
                    configurationSettings.HardwareConfigurationNumber = settingsRootNode.Attribute(PropertyNames.HardwareConfigurationNumber.ToString()).ParseString(configurationSettings.HardwareConfigurationNumber);
                    configurationSettings.TouchScreenComPort = settingsRootNode.Attribute(PropertyNames.TouchScreenCOMPort.ToString()).ParseString(configurationSettings.TouchScreenComPort);
                    configurationSettings.ExternalComPort = settingsRootNode.Attribute(PropertyNames.ExternalCOMPort.ToString()).ParseString(configurationSettings.ExternalComPort);
                }

                // Covers two cases: no element was found (including a null root), or the parsed
                // data failed IsValid. In both cases the parsed object is discarded and the
                // defaults are loaded again.
                if (settingsRootNode == null || !configurationSettings.IsValid)
                {
                    LoadDefaultSettings();
                }
            }
        }

        //----------------------------------------------------------------------------------
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var settings = settingsToCopy as DeviceIdentificationResults;
            // Any other SettingsBase, and null, fails the cast; the error is logged and an
            // ArgumentException is thrown before any field changes.
            if (settings == null)
            {
                Logger.Error("{0}.CopyFrom: settingsToCopy was not {0}", nameof(DeviceIdentificationResults));
                throw new ArgumentException(string.Format("{0} was not {0}", nameof(DeviceIdentificationResults)));
            }

            base.CopyFrom(settingsToCopy);
            // A new ConfigurationSettings is built from the source's object, so the two instances
            // do not hold the same reference.
            configurationSettings = new ConfigurationSettings(settings.configurationSettings);
        }
        //----------------------------------------------------------------------------------
        public override string ToString()
        {
            // Produces text shaped like "Serial-nr=S, HwConfig=N (NibpmType with
            // HardwareConfiguration)", using the unlocalized enum names.
            return string.Format("Serial-nr={0}, HwConfig={1} ({2} with {3})", SerialNumber, HardwareConfigurationNumber, NibpmType, HardwareConfiguration);
        }

        //----------------------------------------------------------------------------------
        void LoadDefaultSettings()
        {
            try
            {
                // Exceptions from Load are caught and logged only at Info level, and the empty
                // object below becomes the current configuration.
                configurationSettings = ConfigurationSettings.Load();
            }
            catch (Exception ex)
            {
                Logger.Info("DeviceIdentificationResults.LoadDefaultSettings failed: {0}", ex.Message);
                configurationSettings = new ConfigurationSettings();
            }
        }

        //----------------------------------------------------------------------------------
        enum PropertyNames
        {
            SerialNumber,
            HardwareConfigurationNumber,
            NovaScopeVersion,
            TouchScreenCOMPort,
            ExternalCOMPort
        }
    }
}
