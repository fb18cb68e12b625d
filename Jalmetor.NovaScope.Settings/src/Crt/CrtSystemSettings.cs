/*
 * Holds the CRT delay range (minimum, interval and maximum) and the signal identifier to optimize,
 * and moves these values to and from XML. CreateSettingsNode writes an element named after the
 * setting's Name. That element has a DelayRange child with three numeric attributes and a
 * SignalToOptimize child holding the identifier as a hex string. ParseSettingsNode takes the
 * parent of such an element, finds the child by Name and overwrites all four values, but only when
 * CheckEditable allows it. CopyFrom copies the base state and then the four values, and the copy
 * constructor relies on it.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.Crt
{
    /// <summary>
    /// This class holds the system settings of the CRT: min, in, max for CRT delay measurements,
    /// and which signal we use for this purpose.
    /// </summary>
    public sealed class CrtSystemSettings : SettingsBase, ISettings
    {
        /// <summary>
        /// Each member's ToString() is used as an element or attribute name, so renaming a member
        /// changes both the XML that is written and the XML expected on read.
        /// </summary>
        private enum XmlNames
        {
            SignalToOptimize,
            SignalId,
            DelayRange,
            Interval,
            Minimum,
            Maximum
        }

        public int DelayInterval { get; private set; } = 20;

        public int MinDelay { get; private set; } = 40;

        public int MaxDelay { get; private set; } = 320;

        /// <summary>
        /// Like the other three values, this is set only by parsing or by CopyFrom after
        /// construction.
        /// </summary>
        public ESignalIdentifier SignalIdToOptimize { get; private set; } = (ESignalIdentifier)0x41;

        public CrtSystemSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
             : base(name, settingType, profileSpecific, supportedApps)
        {
        }

        /// <summary>
        /// The base constructor takes the name, type, profile flag and supported applications from
        /// the source, and CopyFrom then copies the rest.
        /// </summary>
        public CrtSystemSettings(CrtSystemSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.CopyFrom(other);
        }

        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement delayRangeSettings = new(XmlNames.DelayRange.ToString());
            delayRangeSettings.Add(new XAttribute(XmlNames.Minimum.ToString(), this.MinDelay));
            delayRangeSettings.Add(new XAttribute(XmlNames.Interval.ToString(), this.DelayInterval));
            delayRangeSettings.Add(new XAttribute(XmlNames.Maximum.ToString(), this.MaxDelay));

            XElement sigToOptimizeSettings = new(XmlNames.SignalToOptimize.ToString());
            // Formats the identifier as uppercase hex with a 0x prefix. For example, 0x41 becomes
            // "41" and then "0x41".
            sigToOptimizeSettings.Add(new XAttribute(XmlNames.SignalId.ToString(),
                ((int)this.SignalIdToOptimize).ToString("X", CultureInfo.InvariantCulture).Insert(0, "0x")));

            XElement root = new(this.Name);
            root.Add(delayRangeSettings);
            root.Add(sigToOptimizeSettings);
            return root;
        }

        public void ParseSettingsNode(XElement settingsRootNode)
        {
            var ourElement = settingsRootNode.Element(this.Name);
            // A missing element is logged and ignored, so every value stays unchanged. By
            // contrast, a missing DelayRange or SignalToOptimize child below it throws
            // XmlException.
            if (ourElement == null || ourElement.Name != (XName)this.Name)
            {
                var name = ourElement != null ? ourElement.Name.ToString() : "<empty>";
                Logger.Error(CultureInfo.InvariantCulture,
                    $"CrtSystemSettings.ParseSettingsNode: '{this.Name}' expected, but '{name}' found.");
                return;
            }

            if (this.CheckEditable())
            {

                var rangeElement = ourElement.Element(XmlNames.DelayRange.ToString());
                if (rangeElement == null)
                {
                    Logger.Error("CrtSystemSettings.ParseSettingsNode: delayRangeSettings was null");
                    throw new XmlException("delayRangeSettings was null");
                }

                // Each call passes the same number that the matching property initializer uses.
                this.MinDelay = rangeElement.Attribute(XmlNames.Minimum.ToString()).ParseNumber(40);
                this.DelayInterval = rangeElement.Attribute(XmlNames.Interval.ToString()).ParseNumber(20);
                this.MaxDelay = rangeElement.Attribute(XmlNames.Maximum.ToString()).ParseNumber(320);

                var bpElement = ourElement.Element(XmlNames.SignalToOptimize.ToString());
                if (bpElement == null)
                {
                    Logger.Error("CrtSystemSettings.ParseSettingsNode: bpElement was null");
                    throw new XmlException("bpElement was null");
                }

                this.SignalIdToOptimize = (ESignalIdentifier)bpElement.Attribute(XmlNames.SignalId.ToString()).ParseHexNumber(0x1000101B);
            }
            // else use hardcoded or previous defaults
        }

        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            // Any other SettingsBase subtype is logged and rejected with ArgumentException before
            // anything is copied, so this object stays unchanged.
            if (settingsToCopy is not CrtSystemSettings other)
            {
                Logger.Error("CrtSystemSettings.CopyFrom: settingsToCopy was not CrtSystemSettings");
                throw new ArgumentException("settingsToCopy was not CrtSystemSettings");
            }

            base.CopyFrom(settingsToCopy);
            this.DelayInterval = other.DelayInterval;
            this.MinDelay = other.MinDelay;
            this.MaxDelay = other.MaxDelay;
            this.SignalIdToOptimize = other.SignalIdToOptimize;
        }
    }
}
