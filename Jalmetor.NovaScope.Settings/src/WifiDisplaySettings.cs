namespace Jalmetor.NovaScope.Settings
{
    #region Namespaces

    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.Helpers;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    #endregion Namespaces

    /// <summary>
    /// Class for the WifiDisplaySettings
    /// </summary>
    public class WifiDisplaySettings : SettingsBase, ISettings
    {
        #region Variables

        /// <summary> Indicates whether tcp messages should be send  </summary>
        private bool enabled;

        /// <summary> Ip adress of the tcp display server, default trigger via settings</summary>
        private string serverIp = "192.168.0.1";

        /// <summary> Port of the tcp display server, default trigger via settings</summary>
        private int serverPort = 1000;
        #endregion Variables

        /// <summary>
        /// Initializes a new instance of the <see cref="WifiDisplaySettings"/> class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="settingType">The settings option of the class</param>
        /// <param name="profileSpecific">Determines whether the settings are profile specific.</param>
        /// <param name="supportedApps">The supported apps.</param>
        public WifiDisplaySettings(
            string name,
            ESettingsType settingType,
            bool profileSpecific,
            Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            // empty
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WifiDisplaySettings"/> class.
        /// </summary>
        /// <param name="other">The other WifiDisplaySettings.</param>
        public WifiDisplaySettings(WifiDisplaySettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.CopyFrom(other);
        }

        #region Properties

        /// <summary>
        /// Sets whether sending to the display server is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.enabled = value;
                }
            }
        }

        /// <summary>
        /// Sets the ServerIP of the display server.
        /// </summary>
        public string ServerIP
        {
            get
            {
                return this.serverIp;
            }
            
            set
            {
                if (this.CheckEditable())
                {
                    this.serverIp = value;
                }
            }
        }

        /// <summary>
        /// Sets the ServerPort of the display server.
        /// </summary>
        public int ServerPort
        {
            get
            {
                return this.serverPort;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.serverPort = value;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Create a Settings node for the WifiDisplaySettings
        /// </summary>
        /// <returns>Settings node</returns>
        /// <param name="settingsToStore">Requested settings type</param>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement settingsNode = null;

            // Nothing is written unless the requested file type matches this setting's own type;
            // in that case null is returned, and the caller must handle null.
            if (settingsToStore == this.SettingType)
            {
                settingsNode = new XElement(this.Name);
                settingsNode.Add(new XAttribute(XmlAttributes.Enabled.ToString(), this.enabled));

                var serverSettingsNode = new XElement(XmlNodes.Server.ToString());
                settingsNode.Add(serverSettingsNode);
                serverSettingsNode.Add(new XAttribute(XmlAttributes.Ip.ToString(), this.serverIp));
                serverSettingsNode.Add(new XAttribute(XmlAttributes.Port.ToString(), this.serverPort));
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
                // The null-conditional operator lets a null root act like a missing node, so the
                // current values are kept.
                settingsRootNode = settingsRootNode?.Element(this.Name);
                if (settingsRootNode != null)
                {
                    // A missing Enabled attribute turns sending off instead of keeping the
                    // previous value.
                    this.enabled = settingsRootNode.Attribute(XmlAttributes.Enabled.ToString()).ParseBoolean(false);

                    var serverSettingsNode = settingsRootNode.Element(XmlNodes.Server.ToString());
                    if (serverSettingsNode != null)
                    {
                        // A missing Ip attribute falls back to a different address than the field
                        // initializer, so loading a file that lacks it changes the address that
                        // was in memory.
                        this.serverIp = serverSettingsNode.Attribute(XmlAttributes.Ip.ToString()).ParseString("169.254.0.1");
                        // A missing Port attribute gives 1000, which matches the field default.
                        this.serverPort = serverSettingsNode.Attribute(XmlAttributes.Port.ToString()).ParseNumber(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Copy the WifiDisplaySettings setting values from another WifiDisplaySettings
        /// </summary>
        /// <param name="settingsToCopy">The settingsToCopy to copy values for</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var other = settingsToCopy as WifiDisplaySettings;

            // Ensure valid settings
            if (other == null)
            {
                Logger.Error("WifiDisplaySettings.CopyFrom: settingsToCopy was not WifiDisplaySettings");
                throw new ArgumentException("WifiDisplaySettings was not WifiDisplaySettings");
            }

            base.CopyFrom(settingsToCopy);

            // The fields are assigned directly, bypassing CheckEditable, so a copy succeeds even
            // when the property setters would refuse the change.
            this.enabled = other.enabled;
            this.serverIp = other.serverIp;
            this.serverPort = other.serverPort;
        }
        #endregion Methods

        /// <summary> Xml attributes </summary>
        private enum XmlAttributes
        {
            /// <summary>
            /// The enum member names are written as the XML attribute names, so renaming a member
            /// breaks existing files.
            /// </summary>
            Enabled,

            Ip,

            Port
        }

        /// <summary> Xml nodes </summary>
        private enum XmlNodes
        {
            Server
        }
    }
}
