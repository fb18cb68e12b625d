using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Helpers
{
    /// <summary>
    /// PortConfig contains the setting for the port of a device.
    /// </summary>
    public class PortConfig
    {
        public PortConfig()
        {
        }

        public PortConfig(string portName, int baudRate, string deviceType, string ipAddress = "")
        {
            // Only names beginning with "COM", in any letter case, count as enabled ports.
            IsEnabled = portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase);
            PortName = portName;
            this.baudRate = baudRate;
            DeviceType = deviceType;
            // In the simulator an empty address becomes the loopback address. Other application
            // types keep it empty.
            if (ApplicationType.TypeOfApplication == EApplicationType.Simulator && string.IsNullOrWhiteSpace(ipAddress))
            {
                IpAddress = "127.0.0.1";
            }
            else
            {
                IpAddress = ipAddress;
            }
        }

        public PortConfig(string portName, int baudRate) : this(portName, baudRate, string.Empty, "")
        {
        }

        /// <summary>
        /// Gets whether the port is enabled
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Gets the PortName
        /// </summary>
        public string PortName { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the type to be loaded (compatible setting)
        /// </summary>
        public string DeviceType { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the IP address to use for communication over Hl7 Ethernet interface
        /// </summary>
        public string IpAddress { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the BaudRate
        /// </summary>
        public int BaudRate
        {
            get
            {
                // A stored rate of zero or less means "use the monitor's default". So an absent
                // BaudRate attribute falls back to DefaultBaudRate, as long as ParseNumber returns
                // 0 or less for it.
                if (baudRate <= 0) return DefaultBaudRate;
                else return baudRate;
            }
        }

        /// <summary>
        /// Gets or sets the defaults BaudRate, this is set by the sleection of the monitor
        /// </summary>
        public int DefaultBaudRate
        {
            // The getter is private, so outside code can supply the fallback rate but only reads
            // the effective rate through BaudRate.
            private get;
            set;
        }

        //HELPER
        private int baudRate;

        #region ISettings Members

        //Create DOM
        public XElement CreateSettingsNode(string nodeName)
        {
            var result = new XElement(nodeName);

            result.Add(new XAttribute(EnabledXAttributeName, IsEnabled));
            result.Add(new XAttribute(PortXAttributeName, PortName));
            // The effective rate is written, so a default in use at save time is stored as a fixed
            // value.
            result.Add(new XAttribute(BaudRateXAttributeName, BaudRate));
            // Empty optional fields are left out of the XML, and parsing treats an absent
            // attribute as "keep the current value".
            if (!string.IsNullOrEmpty(DeviceType))
            {
                result.Add(new XAttribute(DeviceTypeXAttributeName, DeviceType));
            }
            if (!string.IsNullOrEmpty(IpAddress))
            {
                result.Add(new XAttribute(IpAddressXAttributeName, IpAddress));
            }

            return result;
        }

        /// <summary>
        /// Parse DOM
        /// </summary>
        /// <param name="settingsNode"></param>
        public void ParseSettingsNode(XElement settingsNode)
        {
            //The source node for this function is v. large: those should be produced by the CreateDOM function. 
            // A more or less weak defaults solution is employed so that app will survive slight mistakes in the
            // XML.
            if (settingsNode != null)
            {
                IsEnabled = settingsNode.Attribute(EnabledXAttributeName).ParseBoolean(false);
                PortName = settingsNode.Attribute(PortXAttributeName).ParseString(string.Empty);
                baudRate = settingsNode.Attribute(BaudRateXAttributeName).ParseNumber();

                XAttribute? deviceType = settingsNode.Attribute(DeviceTypeXAttributeName);
                // A missing DeviceType keeps the value from construction or from the previous
                // parse.
                if (deviceType != null)
                {
                    DeviceType = deviceType.ParseString(string.Empty);
                }

                XAttribute? ipAddress = settingsNode.Attribute(IpAddressXAttributeName);
                if (ipAddress != null)
                {
                    IpAddress = ipAddress.ParseString(string.Empty);
                }
                else if (ApplicationType.TypeOfApplication == EApplicationType.Simulator)
                {
                    IpAddress = "127.0.0.1";
                }
            }
        }

        #endregion

        public override string ToString()
        {
            // This prints the raw field rather than BaudRate, so a defaulted rate shows as its
            // stored value of 0 or less.
            return string.IsNullOrEmpty(DeviceType) ?
                PortName + ": baudrate = " + baudRate :
                string.IsNullOrEmpty(IpAddress) ?
                PortName + ": baudrate = " + baudRate + " (" + DeviceType + ")"
                :
                PortName + ": baudrate = " + baudRate + ": ip address = " + IpAddress + " (" + DeviceType + ")";
        }

        private const string EnabledXAttributeName = "Enabled";
        private const string PortXAttributeName = "Port";
        private const string BaudRateXAttributeName = "BaudRate";
        private const string DeviceTypeXAttributeName = "DeviceType";
        private const string IpAddressXAttributeName = "IpAddress";
    }
}
