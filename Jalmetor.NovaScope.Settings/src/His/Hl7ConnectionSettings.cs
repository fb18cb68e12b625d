/*
 * Holds the HL7 connection parameters for both ends of a link and stores them as attributes on an
 * XML element named after the settings Name. The attribute names come from the XmlNames enum.
 * Every setter goes through CheckEditable from SettingsBase, so the constructors, CopyFrom and
 * ParseSettingsNode change values only while editing is allowed. IsValid checks the port and
 * timeout ranges and logs each problem it finds.
 */
namespace Jalmetor.NovaScope.Settings.His
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using Jalmetor.Connectivity.Enums;
    using Jalmetor.Connectivity.HL7.V2.Interfaces;
    using Jalmetor.Connectivity.Interfaces;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.SettingsFiles;
    using System.Xml.Linq;

    public sealed class Hl7ConnectionSettings : SettingsBase, ISettings, IHl7SettingsInterface, IHisSettings
    {
        private const bool DefaultIsHl7Enabled = false;
        private const string DefaultRemoteHostName = "localhost";
        private const int DefaultRemotePortNumber = 104;
        private const int DefaultLocalPortNumber = 2100;
        private const int DefaultTimeout = 10000;

        private const string DefaultLocalApplication = "NovaScope";
        private const string DefaultLocalFacility = "Local";
        private const string DefaultRemoteApplication = "HIS";
        private const string DefaultRemoteFacility = "Facility";
        private const ECharacterSet DefaultCharacterSet = default(ECharacterSet);

        /// <summary>
        /// These start at the same defaults the constructor assigns. characterSet and isHl7Enabled
        /// take their type defaults, which equal DefaultCharacterSet and DefaultIsHl7Enabled. The
        /// values are therefore defaults even when CheckEditable rejects the constructor's setter
        /// calls.
        /// </summary>
        private ECharacterSet characterSet;
        private bool isHl7Enabled;
        private string localApplication = DefaultLocalApplication;
        private string localFacility = DefaultLocalFacility;
        private int localPortNumber = DefaultLocalPortNumber;
        private string remoteApplication = DefaultRemoteApplication;
        private string remoteFacility = DefaultRemoteFacility;
        private string remoteHostName = DefaultRemoteHostName;
        private int remotePortNumber = DefaultRemotePortNumber;
        private int timeoutListener = DefaultTimeout;
        private int timeoutSender = DefaultTimeout;

        public Hl7ConnectionSettings(
            string name,
            ESettingsType settingType,
            bool profileSpecific,
            Collection<EApplication> supportedApps)
            : base(name: name, settingType: settingType, profileSpecific: profileSpecific, supportedApps: supportedApps)
        {
            // These assignments go through the setters and are dropped when CheckEditable returns
            // false. localPortNumber is set on the field directly, so it always applies.
            this.RemoteHostName = DefaultRemoteHostName;
            this.RemotePortNumber = DefaultRemotePortNumber;
            this.localPortNumber = DefaultLocalPortNumber;
            this.TimeoutListener = DefaultTimeout;
            this.TimeoutSender = DefaultTimeout;
            this.LocalApplication = DefaultLocalApplication;
            this.LocalFacility = DefaultLocalFacility;
            this.RemoteApplication = DefaultRemoteApplication;
            this.RemoteFacility = DefaultRemoteFacility;
        }

        /// <summary>
        /// Takes the name, settings type, profile flag and supported applications from other, then
        /// copies the values through CopyFrom, which is subject to CheckEditable.
        /// </summary>
        public Hl7ConnectionSettings(Hl7ConnectionSettings other)
            : base(name: other.Name, settingType: other.SettingType, profileSpecific: other.IsProfileSpecific, supportedApps: other.SupportedApplications)
        {
            this.CopyFrom(other);
        }

        /// <summary>
        /// Runs every check instead of stopping at the first, so a single call logs all problems.
        /// Ports must be 1..65535 and timeouts at least 1; the enable flag, names and character set
        /// are not checked. Example: remote port 0 together with sender timeout 0 logs two lines
        /// and returns false.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                var isValid = true;

                if (this.RemoteHostName.Length == 0)
                {
                    Logger.Info("RemoteHL7System.RemoteHostName is empty.");
                    isValid = false;
                }

                if ((this.RemotePortNumber < 1) || (this.RemotePortNumber > 65535))
                {
                    Logger.Info("RemoteHL7System.RemotePortNumber is " + this.RemotePortNumber + " (not valid value).");
                    isValid = false;
                }

                if ((this.LocalPortNumber < 1) || (this.LocalPortNumber > 65535))
                {
                    Logger.Info("RemoteHL7System.LocalPortNumber is " + this.LocalPortNumber + " (not valid value).");
                    isValid = false;
                }

                if (this.TimeoutListener < 1)
                {
                    Logger.Info("RemoteHL7System.TimeoutListener is " + this.TimeoutListener + " (not valid value).");
                    isValid = false;
                }

                if (this.TimeoutSender < 1)
                {
                    Logger.Info("RemoteHL7System.TimeoutSender is " + this.TimeoutSender + " (not valid value).");
                    isValid = false;
                }

                return isValid;
            }
        }

        public bool IsHl7Enabled
        {
            get
            {
                return this.isHl7Enabled;
            }

            set
            {
                // When editing is not allowed, the assignment is dropped without notice; every
                // setter below has the same guard.
                if (this.CheckEditable())
                {
                    this.isHl7Enabled = value;
                }
            }
        }

        public string RemoteHostName
        {
            get
            {
                return this.remoteHostName;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.remoteHostName = value;
                }
            }
        }

        public int RemotePortNumber
        {
            get
            {
                return this.remotePortNumber;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.remotePortNumber = value;
                }
            }
        }

        public int LocalPortNumber
        {
            get
            {
                return this.localPortNumber;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.localPortNumber = value;
                }
            }
        }

        public int TimeoutListener
        {
            get
            {
                return this.timeoutListener;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.timeoutListener = value;
                }
            }
        }

        public int TimeoutSender
        {
            get
            {
                return this.timeoutSender;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.timeoutSender = value;
                }
            }
        }

        public string LocalApplication
        {
            get
            {
                return this.localApplication;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.localApplication = value;
                }
            }
        }

        public string LocalFacility
        {
            get
            {
                return this.localFacility;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.localFacility = value;
                }
            }
        }

        public string RemoteApplication
        {
            get
            {
                return this.remoteApplication;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.remoteApplication = value;
                }
            }
        }

        public string RemoteFacility
        {
            get
            {
                return this.remoteFacility;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.remoteFacility = value;
                }
            }
        }

        public ECharacterSet CharacterSet
        {
            get
            {
                return this.characterSet;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.characterSet = value;
                }
            }
        }

        /// <summary>
        /// Not stored in this object and not written to XML; it is read from FactorySettings on
        /// each access.
        /// </summary>
        public string MessagesDirectoryPath
        {
            get
            {
                return FactorySettings.Instance.HisRootDirectory;
            }
        }

        /// <summary>
        /// settingsToStore is not consulted, so every value is written whatever settings type is
        /// requested. Renaming an XmlNames member changes the attribute name, and existing files
        /// then no longer supply that value.
        /// </summary>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            var rootNode = new XElement(this.Name);

            // HMI HIS SETTINGS
            rootNode.Add(new XAttribute(XmlNames.IsHl7Enabled.ToString(), this.IsHl7Enabled));
            rootNode.Add(new XAttribute(XmlNames.RemoteHostName.ToString(), this.RemoteHostName));
            rootNode.Add(new XAttribute(XmlNames.RemotePortNumber.ToString(), this.RemotePortNumber));
            rootNode.Add(new XAttribute(XmlNames.TimeoutListener.ToString(), this.TimeoutListener));
            rootNode.Add(new XAttribute(XmlNames.TimeoutSender.ToString(), this.TimeoutSender));

            rootNode.Add(new XAttribute(XmlNames.LocalApplication.ToString(), this.LocalApplication));
            rootNode.Add(new XAttribute(XmlNames.LocalFacility.ToString(), this.LocalFacility));
            rootNode.Add(new XAttribute(XmlNames.RemoteApplication.ToString(), this.RemoteApplication));
            rootNode.Add(new XAttribute(XmlNames.RemoteFacility.ToString(), this.RemoteFacility));

            rootNode.Add(new XAttribute(XmlNames.LocalPortNumber.ToString(), this.LocalPortNumber));
            rootNode.Add(new XAttribute(XmlNames.CharacterSet.ToString(), this.characterSet));

            return rootNode;
        }

        /// <summary>
        /// Expects the parent element and looks up the child named Name. If that child is missing,
        /// an error is logged and every value stays as it was.
        /// </summary>
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            var hl7Node = settingsRootNode.Element(this.Name);

            if (hl7Node == null || hl7Node.Name != this.Name)
            {
                var foundElement = hl7Node != null ? hl7Node.Name.ToString() : "<empty>";
                Logger.Error(CultureInfo.InvariantCulture, "HL7ConnectionSettings.ParseSettingsNode: '" + this.Name + "' expected, but '" + foundElement + "' found.");
                return;
            }

            // Each parse call gets the current value as its default argument, except CharacterSet,
            // which gets DefaultCharacterSet. The setters apply CheckEditable again.
            if (this.CheckEditable())
            {
                this.IsHl7Enabled = hl7Node.Attribute(XmlNames.IsHl7Enabled.ToString()).ParseBoolean(this.IsHl7Enabled);
                this.RemoteHostName = hl7Node.Attribute(XmlNames.RemoteHostName.ToString()).ParseString(this.RemoteHostName);
                this.RemotePortNumber = hl7Node.Attribute(XmlNames.RemotePortNumber.ToString()).ParseNumber(this.RemotePortNumber);
                this.TimeoutListener = hl7Node.Attribute(XmlNames.TimeoutListener.ToString()).ParseNumber(this.TimeoutListener);
                this.TimeoutSender = hl7Node.Attribute(XmlNames.TimeoutSender.ToString()).ParseNumber(this.TimeoutSender);

                this.LocalApplication = hl7Node.Attribute(XmlNames.LocalApplication.ToString()).ParseString(this.LocalApplication);
                this.LocalFacility = hl7Node.Attribute(XmlNames.LocalFacility.ToString()).ParseString(this.LocalFacility);
                this.RemoteApplication = hl7Node.Attribute(XmlNames.RemoteApplication.ToString()).ParseString(this.RemoteApplication);
                this.RemoteFacility = hl7Node.Attribute(XmlNames.RemoteFacility.ToString()).ParseString(this.RemoteFacility);

                this.LocalPortNumber = hl7Node.Attribute(XmlNames.LocalPortNumber.ToString()).ParseNumber(this.LocalPortNumber);
                this.CharacterSet = hl7Node.Attribute(XmlNames.CharacterSet.ToString()).ParseEnum(DefaultCharacterSet);
            }
        }

        /// <summary>
        /// The base part is copied first, even when settingsToCopy turns out not to be HL7
        /// settings; in that case only the error is logged.
        /// </summary>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            base.CopyFrom(settingsToCopy);

            if (settingsToCopy is Hl7ConnectionSettings hl7Settings)
            {
                this.IsHl7Enabled = hl7Settings.IsHl7Enabled;
                this.RemoteHostName = hl7Settings.RemoteHostName;
                this.RemotePortNumber = hl7Settings.RemotePortNumber;
                this.TimeoutListener = hl7Settings.TimeoutListener;
                this.TimeoutSender = hl7Settings.TimeoutSender;

                this.LocalApplication = hl7Settings.LocalApplication;
                this.LocalFacility = hl7Settings.LocalFacility;
                this.RemoteApplication = hl7Settings.RemoteApplication;
                this.RemoteFacility = hl7Settings.RemoteFacility;

                this.LocalPortNumber = hl7Settings.LocalPortNumber;
                this.CharacterSet = hl7Settings.CharacterSet;
            }
            else
            {
                Logger.Error("HL7ConnectionSettings.CopyFrom: settings not of correct type");
            }
        }

        /// <summary>
        /// Member names serve as the XML attribute names for both writing and parsing.
        /// </summary>
        private enum XmlNames
        {
            IsHl7Enabled,
            RemoteHostName,
            RemotePortNumber,

            TimeoutListener,
            TimeoutSender,

            LocalApplication,
            LocalFacility,
            RemoteApplication,
            RemoteFacility,

            LocalPortNumber,
            CharacterSet
        }
    }
}
