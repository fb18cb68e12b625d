/*
 * Holds the Contraction Response Test's repetition count, reference delay, speaker volume
 * percentage and a set of integer delays, and moves them to and from XML. CreateSettingsNode
 * writes an element named after the setting, with the three numbers as attributes and one Delay
 * child per delay. ParseSettingsNode reads the same shape back from the matching child of a given
 * root. Public setters and parsing change state only when the base CheckEditable call returns
 * true, while CopyFrom writes the fields directly.
 */
namespace Jalmetor.NovaScope.Settings.Crt
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Xml.Linq;

    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    /// <summary>
    /// Contains the settings of the Contraction Response Test.
    /// </summary>
    public sealed class CrtProtocolSettings : SettingsBase, ISettings
    {
        #region Constants

        private const int DefaultReferenceDelay = 120;
        private const int DefaultNumberOfRepetitions = 3;
        private const int DefaultSpeakerVolumePerc = 100;

        /// <summary>
        /// Each member name is turned into an XML attribute or element name with ToString(), so
        /// renaming a member changes the stored file format and stops older files from parsing.
        /// </summary>
        private enum XmlNames
        {
            NumberOfRepetitions,
            ReferenceDelay,
            SpeakerVolumePerc,
            Delays,
            Delay,
        }
        #endregion

        #region Fields

        private SettingsValueTypeSet<int> delays;

        private int numberOfRepetitions = DefaultNumberOfRepetitions;

        private int referenceDelay = DefaultReferenceDelay;

        private int speakerVolumePerc = DefaultSpeakerVolumePerc;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the numeric fields to their defaults and starts with an empty delay set that
        /// carries the same name and settings type.
        /// </summary>
        public CrtProtocolSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            this.numberOfRepetitions = DefaultNumberOfRepetitions;
            this.referenceDelay = DefaultReferenceDelay;
            this.delays = new SettingsValueTypeSet<int>(name, settingType);
        }

        /// <summary>
        /// Builds the base from the other instance's name, type, profile flag and supported
        /// applications, then copies the values through CopyFrom, which gives the new instance its
        /// own delay set.
        /// </summary>
        public CrtProtocolSettings(CrtProtocolSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.CopyFrom(other);
        }
        #endregion

        #region Properties

        public int NumberOfRepetitions
        {
            get => this.numberOfRepetitions;
            set
            {
                if (this.CheckEditable())
                {
                    this.numberOfRepetitions = value;
                }
            }
        }

        public int ReferenceDelay
        {
            get => this.referenceDelay;

            set
            {
                if (this.CheckEditable())
                {
                    this.referenceDelay = value;
                }
            }
        }

        public SettingsValueTypeSet<int> Delays
        {
            get
            {
                return this.delays;
            }

            // The setter is private and guarded by CheckEditable, so outside code can change
            // delays only through the set that the getter returns.
            private set
            {
                if (this.CheckEditable())
                {
                    this.delays = value;
                }
            }
        }

        public int SpeakerVolumePerc
        {
            get => this.speakerVolumePerc;
            set
            {
                if (this.CheckEditable())
                {
                    this.speakerVolumePerc = value;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Create the XmlRepresentation of the Settings to store on disk.
        /// </summary>
        /// <returns>The XmlRepresentation of the Settings to store.</returns>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            // The element takes the setting's own name. For a setting named N with delays 5 and
            // 10, the result is an N element with NumberOfRepetitions, ReferenceDelay and
            // SpeakerVolumePerc attributes and two Delay children holding 5 and 10.
            var settingNode = new XElement(this.Name);

            settingNode.Add(new XAttribute(XmlNames.NumberOfRepetitions.ToString(), this.NumberOfRepetitions));
            settingNode.Add(new XAttribute(XmlNames.ReferenceDelay.ToString(), this.ReferenceDelay));
            settingNode.Add(new XAttribute(XmlNames.SpeakerVolumePerc.ToString(), this.SpeakerVolumePerc));

            if (this.Delays != null)
            {
                foreach (var delay in this.Delays)
                {
                    settingNode.Add(new XElement(XmlNames.Delay.ToString(), delay));
                }
            }

            return settingNode;
        }

        /// <summary>
        /// Reads all the configurable settings from the settingNode
        /// </summary>
        /// <param name="settingsRootNode">the XML root of the settings to load</param>
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            // Looks for a direct child of the given root that carries this setting's name, so the
            // argument is the parent of what CreateSettingsNode returns, not that element itself.
            var crtSettingsNode = settingsRootNode.Element(this.Name);

            if (crtSettingsNode == null || crtSettingsNode.Name != this.Name)
            {
                var unexpected = crtSettingsNode != null ? crtSettingsNode.Name.ToString() : "<empty>";
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "CrtProtocolSettings.ParseSettingsNode: '" + this.Name + "' expected, but '" + unexpected + "' found.");
            }
            else if (this.CheckEditable())
            {
                // A missing attribute falls back to the default for repetitions and reference delay;
                // volume falls back to 100.
                this.NumberOfRepetitions = XmlExtensions.ParseNumber(crtSettingsNode.Attribute(XmlNames.NumberOfRepetitions.ToString()), DefaultNumberOfRepetitions);
                this.ReferenceDelay = XmlExtensions.ParseNumber(crtSettingsNode.Attribute(XmlNames.ReferenceDelay.ToString()), DefaultReferenceDelay);
                this.SpeakerVolumePerc = XmlExtensions.ParseNumber(crtSettingsNode.Attribute(XmlNames.SpeakerVolumePerc.ToString()), DefaultSpeakerVolumePerc);

                // A fresh set replaces the old one, so delays from an earlier load never mix with
                // the ones read now; an element with no Delay children leaves the set empty.
                this.Delays = new SettingsValueTypeSet<int>(this.Name, this.SettingType);

                foreach (var delayNode in crtSettingsNode.Elements(XmlNames.Delay.ToString()))
                {
                    // Delay text is parsed with int.TryParse, so a value such as "12.5" or empty
                    // text is logged and skipped while the remaining delays still load.
                    if (int.TryParse(delayNode.Value, out var value))
                    {
                        this.Delays.Add(value);
                    }
                    else
                    {
                        Logger.Error(
                            CultureInfo.InvariantCulture,
                            "CrtProtocolSettings.ParseSettingsNode: Error parsing delay '" + delayNode + "'");
                    }
                }
            }
        }

        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            // The pattern check fails for null as well as for any other settings type, and both
            // cases end in a logged ArgumentException before any state changes.
            if (!(settingsToCopy is CrtProtocolSettings other))
            {
                Logger.Error("CrtProtocolSettings.CopyFrom: settingsToCopy was not CrtProtocolSettings");
                throw new ArgumentException("settingsToCopy was not CrtProtocolSettings");
            }

            base.CopyFrom(settingsToCopy);

            // Fields are assigned directly rather than through the properties, so CheckEditable
            // cannot block the copy.
            this.numberOfRepetitions = other.NumberOfRepetitions;
            this.referenceDelay = other.ReferenceDelay;
            this.speakerVolumePerc = other.SpeakerVolumePerc;

            // A new set is filled one element at a time so the two instances never share one delay
            // collection; a null source set yields an empty one.
            var newList = new SettingsValueTypeSet<int>(other.Name, other.SettingType);

            if (other.Delays != null)
            {
                foreach (var delay in other.Delays)
                {
                    newList.Add(delay);
                }
            }

            this.delays = newList;
        }
        #endregion
    }
}
