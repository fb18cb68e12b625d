#define TRACE

namespace Jalmetor.NovaScope.Settings
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Xml.Linq;

    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    /// <summary>
    /// Container to store settings related to network connections
    /// </summary>
    public sealed class NetworkSettings : SettingsBase, ISettings
    {
        #region Constants

        /// <summary>
        /// Define the XAttribute name for static IP address
        /// </summary>
        private const string StaticIPAddressXAttributeName = "StaticIPAddress";

        /// <summary>
        /// Define the XAttribute name for static network mask
        /// </summary>
        private const string StaticNetworkMaskXAttributeName = "StaticNetworkMask";

        /// <summary>
        /// Define the XAttribute name for static default gateway
        /// </summary>
        private const string StaticDefaultGatewayXAttributeName = "StaticDefaultGateway";

        /// <summary>
        /// Define the XAttribute name for is DHCP
        /// </summary>
        private const string IsDHCPXAttributeName = "IsDHCP";

        /// <summary>
        /// Define the XElement name for file server
        /// </summary>
        private const string FileServerXElementName = "FileServer";

        /// <summary>
        /// Define the XAttribute name for file server path
        /// </summary>
        private const string FileServerPathXAttributeName = "FileServerPath";

        /// <summary>
        /// Define the XAttribute name for file server user name
        /// </summary>
        private const string FileServerUserNameXAttributeName = "FileServerUserName";

        /// <summary>
        /// Define the XAttribute name for file server password
        /// </summary>
        private const string FileServerPasswordXAttributeName = "FileServerPassword";

        /// <summary>
        /// Define the XElement name for web service
        /// </summary>
        private const string WebServiceXElementName = "WebService";

        /// <summary>
        /// Define the XAttribute name for web service enabled
        /// </summary>
        private const string WebServiceEnabledXAttributeName = "Enabled";

        /// <summary>
        /// Define the XAttribute name for web service port
        /// </summary>
        private const string WebServicePortXAttributeName = "Port";

        /// <summary>
        /// Define an invalid IP address
        /// </summary>
        private static readonly string InvalidIPAddress = "---.---.---.---";

        #endregion

        #region Fields

        /// <summary>
        /// Value of web service activation
        /// </summary>
        private bool webServiceEnable;

        /// <summary>
        /// Value of file server password
        /// </summary>
        private string fileServerPassword = string.Empty;

        /// <summary>
        /// Value of file server path
        /// </summary>
        private string fileServerPath = string.Empty;

        /// <summary>
        /// Value of file server user name
        /// </summary>
        private string fileServerUserName = string.Empty;

        /// <summary>
        /// Value of IsDHCP
        /// </summary>
        private bool isDHCP = true;

        /// <summary>
        /// Value of static default gateway
        /// </summary>
        private string staticDefaultGateway = string.Empty;

        /// <summary>
        /// Value of static IP address
        /// </summary>
        private string staticIPAddress = string.Empty;

        /// <summary>
        /// Value of static network mask
        /// </summary>
        private string staticNetworkMask = string.Empty;

        /// <summary>
        /// Value of web service port
        /// </summary>
        private int webServicePort = 443;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSettings"/> class.
        /// </summary>
        /// <param name="name">Name of the settings</param>
        /// <param name="settingType">Setting type defines which XML settings file will be used to store it</param>
        /// <param name="profileSpecific">True if the settings are profile specific</param>
        /// <param name="supportedApps">List of applications supporting by this setting</param>
        public NetworkSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            this.IsFileServerActivated = false;
            this.FileServerResult = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSettings"/> class.
        /// </summary>
        /// <param name="other">Other settings instance</param>
        public NetworkSettings(NetworkSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.CopyFrom(other);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the web service url
        /// </summary>
        public string WebServiceURI
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "https://{0}:{1}/", this.CurrentIPAddress, this.WebServicePort);
            }
        }

        /// <summary>
        /// Gets the device name
        /// </summary>
        public string NetworkName
        {
            get
            {
                return Dns.GetHostName();
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid IP address is available
        /// </summary>
        public bool HasValidIPAddress
        {
            get
            {
                return this.CurrentIPAddress != InvalidIPAddress;
            }
        }

        /// <summary>
        /// Gets the actual IP address
        /// </summary>
        public string CurrentIPAddress
        {
            get
            {
                string address;             
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    address = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                        .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString() 
                        ?? InvalidIPAddress;
                }
                else
                {
                    address = InvalidIPAddress;
                }

                return address;
            }
        }

        /// <summary>
        /// Gets the actual DNS network mask
        /// </summary>
        public string CurrentNetworkMask
        {
            get
            {
                string address = InvalidIPAddress;                
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    NetworkInterface activeInterface = NetworkInterface.GetAllNetworkInterfaces()
                        .FirstOrDefault(itf => itf.NetworkInterfaceType == NetworkInterfaceType.Ethernet);                  

                    if (activeInterface != null)
                    {
                        UnicastIPAddressInformation ipAddressesInformation = activeInterface.GetIPProperties().UnicastAddresses
                            .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);

                        if (ipAddressesInformation != null && ipAddressesInformation.IPv4Mask != null)
                        {
                            address = ipAddressesInformation.IPv4Mask.ToString();
                        }
                    }
                }

                return address;
            }
        }

        /// <summary>
        /// Gets the actual default gateway
        /// </summary>
        public string CurrentDefaultGateway
        {
            get
            {
                string address = InvalidIPAddress;
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    NetworkInterface activeInterface = NetworkInterface.GetAllNetworkInterfaces()
                        .FirstOrDefault(itf => itf.NetworkInterfaceType == NetworkInterfaceType.Ethernet);             

                    if (activeInterface != null)
                    {
                        GatewayIPAddressInformation gatewayInformation = activeInterface.GetIPProperties().GatewayAddresses
                            .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);

                        if (gatewayInformation != null)
                        {
                            address = gatewayInformation.Address.ToString();
                        }
                    }
                }

                return address;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsDHCP
        /// </summary>
        public bool IsDHCP
        {
            get
            {
                return this.isDHCP;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.isDHCP = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the internet address
        /// </summary>
        public string StaticIPAddress
        {
            get
            {
                return this.staticIPAddress;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.staticIPAddress = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the internet network mask
        /// </summary>
        public string StaticNetworkMask
        {
            get
            {
                return this.staticNetworkMask;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.staticNetworkMask = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the internet default gateway
        /// </summary>
        public string StaticDefaultGateway
        {
            get
            {
                return this.staticDefaultGateway;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.staticDefaultGateway = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file server is activated
        /// </summary>
        public bool IsFileServerActivated { get; set; }

        /// <summary>
        /// Gets or sets th result of the last upload to fileserver
        /// </summary>
        public int FileServerResult { get; set; }

        /// <summary>
        /// Gets or sets the file server path
        /// </summary>
        public string FileServerPath
        {
            get
            {
                return this.fileServerPath;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.fileServerPath = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the file server user name
        /// </summary>
        public string FileServerUserName
        {
            get
            {
                return this.fileServerUserName;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.fileServerUserName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the file server password
        /// </summary>
        public string FileServerPassword
        {
            get
            {
                return this.fileServerPassword;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.fileServerPassword = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether web service is enabled
        /// </summary>
        public bool WebServiceEnable
        {
            get
            {
                return this.webServiceEnable;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.webServiceEnable = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the web service port
        /// </summary>
        public int WebServicePort
        {
            get
            {
                return this.webServicePort;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.webServicePort = value;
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
            XElement settingsNode = null;
            if (this.SettingType == settingsToStore)
            {
                settingsNode = new XElement(this.Name);

                settingsNode.Add(new XAttribute(IsDHCPXAttributeName, this.isDHCP));
                settingsNode.Add(new XAttribute(StaticIPAddressXAttributeName, this.staticIPAddress));
                settingsNode.Add(new XAttribute(StaticNetworkMaskXAttributeName, this.staticNetworkMask));
                settingsNode.Add(new XAttribute(StaticDefaultGatewayXAttributeName, this.staticDefaultGateway));

                XElement fileServerNode = new XElement(FileServerXElementName);
                settingsNode.Add(fileServerNode);

                fileServerNode.Add(new XAttribute(FileServerPathXAttributeName, this.fileServerPath));
                fileServerNode.Add(new XAttribute(FileServerUserNameXAttributeName, this.fileServerUserName));
                fileServerNode.Add(new XAttribute(FileServerPasswordXAttributeName, this.fileServerPassword));

                XElement webServiceNode = new XElement(WebServiceXElementName);
                settingsNode.Add(webServiceNode);

                webServiceNode.Add(new XAttribute(WebServiceEnabledXAttributeName, this.webServiceEnable));
                webServiceNode.Add(new XAttribute(WebServicePortXAttributeName, this.webServicePort));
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
                XElement settingsNode = settingsRootNode?.Element(this.Name);
                if (settingsNode != null)
                {
                    this.isDHCP = settingsNode.Attribute(IsDHCPXAttributeName).ParseBoolean(true);
                    this.staticIPAddress = settingsNode.Attribute(StaticIPAddressXAttributeName).ParseString(string.Empty, this.isDHCP);
                    this.staticNetworkMask = settingsNode.Attribute(StaticNetworkMaskXAttributeName).ParseString(string.Empty, this.isDHCP);
                    this.staticDefaultGateway = settingsNode.Attribute(StaticDefaultGatewayXAttributeName).ParseString(string.Empty, this.isDHCP);

                    XElement fileServerNode = settingsNode.Element(FileServerXElementName);
                    if (fileServerNode != null)
                    {
                        this.fileServerPath = fileServerNode.Attribute(FileServerPathXAttributeName).ParseString(string.Empty, true);
                        this.fileServerUserName = fileServerNode.Attribute(FileServerUserNameXAttributeName).ParseString(string.Empty, string.IsNullOrEmpty(this.fileServerPath));
                        this.fileServerPassword = fileServerNode.Attribute(FileServerPasswordXAttributeName).ParseString(string.Empty, string.IsNullOrEmpty(this.fileServerPath));                        
                    }

                    XElement webServiceNode = settingsNode.Element(WebServiceXElementName);
                    if (webServiceNode != null)
                    {
                        this.webServiceEnable = webServiceNode.Attribute(WebServiceEnabledXAttributeName).ParseBoolean(false);
                        this.webServicePort = (int)(webServiceNode.Attribute(WebServicePortXAttributeName).ParseLong(8080));
                    }
                }
            }
        }

        /// <summary>
        /// Reset Existing Settings for Factory default
        /// </summary>
        public void ResetToDefault()
        {
            this.isDHCP = true;
            this.staticIPAddress = string.Empty;
            this.staticNetworkMask = string.Empty;
            this.staticDefaultGateway = string.Empty;

            this.fileServerPath = string.Empty;
            this.fileServerUserName = string.Empty;
            this.fileServerPassword = string.Empty;
            this.IsFileServerActivated = false;
            this.FileServerResult = 0;

            this.webServiceEnable = false;
            this.webServicePort = 443;
        }

        /// <summary>
        /// Make a copy of current instance
        /// </summary>
        /// <param name="settingsToCopy">Instance to copy</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            if (settingsToCopy is not NetworkSettings networkSettings)
            {
                Logger.Error("NetworkSettings.CopyFrom: settingsToCopy was not NetworkSettings");
                throw new ArgumentException("NetworkSettings was not NetworkSettings");
            }

            base.CopyFrom(settingsToCopy);

            this.isDHCP = networkSettings.isDHCP;
            this.staticIPAddress = networkSettings.staticIPAddress;
            this.staticNetworkMask = networkSettings.staticNetworkMask;
            this.staticDefaultGateway = networkSettings.staticDefaultGateway;

            this.fileServerPath = networkSettings.fileServerPath;
            this.fileServerUserName = networkSettings.fileServerUserName;
            this.fileServerPassword = networkSettings.fileServerPassword;
            this.IsFileServerActivated = networkSettings.IsFileServerActivated;
            this.FileServerResult = networkSettings.FileServerResult;

            this.webServiceEnable = networkSettings.webServiceEnable;
            this.webServicePort = networkSettings.webServicePort;
        }
        #endregion
    }
}
