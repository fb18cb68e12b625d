/*
 * Holds the ECG options for one setting (cable, channel, amplification stage, line frequency
 * filter, colour coding, EMG filter and pacemaker detection), together with the alarm level
 * inherited from EcgSettings. CreateSettingsNode builds an element named after the setting that
 * holds an ECG element carrying these attributes and the alarm level's own element, and
 * ParseSettingsNode reads the same layout back. For each selectable value, an Options property
 * returns a fresh list of allowed members, filtered from the enum by a lazy query; the channel
 * list also depends on the cable stored at the time of the call. Setters and parsing change state
 * only when CheckEditable returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    //--------------------------------------------------------------------------------------
    public sealed class EcgMelrotorSettings : EcgSettings, ISettings
    {
        /// <summary>
        /// The member names are used directly as the ECG element's attribute names, so renaming one
        /// stops existing files from being read back.
        /// </summary>
        enum PropertyNames
        {
            ConnectedCable,
            SelectedChannel,
            AmplificationStage,
            LineFrequencyFilter,
            ColorCodingScheme,
            EMGFilter,
            PacemakerDetect
        }
        
        /// <summary>
        /// Name of the child element that carries the ECG attributes, inside the element named
        /// after the setting.
        /// </summary>
        const string EcgSettingsXNodeName = "ECG";

        /// <summary>
        /// Excludes Unknown so that the option lists offered for selection never contain it; the
        /// setter still accepts any value.
        /// </summary>
        readonly IEnumerable<EEcgAmplificationStage> ecgAmplificationStageOptions = Enum.GetValues(typeof(EEcgAmplificationStage)).Cast<EEcgAmplificationStage>().Where(v => v != EEcgAmplificationStage.Unknown);
        /// <summary>
        /// Unknown is excluded from the line frequency filter choices in the same way.
        /// </summary>
        readonly IEnumerable<EEcgLineFrequencyFilter> ecgLineFrequencyFilterOptions = Enum.GetValues(typeof(EEcgLineFrequencyFilter)).Cast<EEcgLineFrequencyFilter>().Where(v => v != EEcgLineFrequencyFilter.Unknown);
        /// <summary>
        /// Only three cable types are offered, whatever else EEcgCable defines. The channel and
        /// colour-coding lists take every member.
        /// </summary>
        readonly IEnumerable<EEcgCable> ecgCableOptions = Enum.GetValues(typeof(EEcgCable)).Cast<EEcgCable>().Where(v => v == EEcgCable.TwelveLeads || v == EEcgCable.FiveLeads || v == EEcgCable.ThreeLeads);
        readonly IEnumerable<EEcgChannel> ecgChannelOptions = Enum.GetValues(typeof(EEcgChannel)).Cast<EEcgChannel>();
        readonly IEnumerable<EEcgColorCodingScheme> ecgColorCodingSchemeOptions = Enum.GetValues(typeof(EEcgColorCodingScheme)).Cast<EEcgColorCodingScheme>();


        /// <summary>
        /// These initial values apply until a file is parsed. Note that parsing falls back to
        /// Stage2, not Stage1, when the attribute is missing.
        /// </summary>
        EEcgAmplificationStage ecgAmplificationStage = EEcgAmplificationStage.Stage1;
        /// <summary>
        /// Not part of the XML written or read here; it changes only through its setter and
        /// CopyFrom.
        /// </summary>
        EBasicBandwidthMode ecgBasicBandwidthMode = EBasicBandwidthMode.Diagnostic;
        EEcgCable ecgCable = EEcgCable.ThreeLeads;
        EEcgLineFrequencyFilter ecgLineFrequencyFilter = EEcgLineFrequencyFilter.Filter50Hz;
        /// <summary>
        /// These two fields start at their enum's default value until they are parsed, copied or
        /// set.
        /// </summary>
        EEcgChannel ecgChannel;
        EEcgColorCodingScheme ecgColorCodingScheme;
        /// <summary>
        /// Pacemaker detection starts enabled, and parsing also passes true as its fallback.
        /// </summary>
        bool ecgPacemakerDetectionEnable = true;

        //----------------------------------------------------------------------------------
        public EcgMelrotorSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {}

        //----------------------------------------------------------------------------------
        public EcgMelrotorSettings(EcgMelrotorSettings other)
            : base(other)
        {
            // The base copy constructor already calls the virtual CopyFrom, which dispatches to
            // this override; this call copies the same values again.
            CopyFrom(other);
        }

        /// <summary>
        /// Each Options getter copies the filtered query into a new List, so each caller gets its
        /// own list and cannot change what other callers see.
        /// </summary>
        public IEnumerable<EEcgAmplificationStage> EcgAmplificationStageOptions
        {
            get { return new List<EEcgAmplificationStage>(ecgAmplificationStageOptions); }
        }
        
        //----------------------------------------------------------------------------------
        public EEcgAmplificationStage EcgAmplificationStage
        {
            get { return ecgAmplificationStage; }
            set
            {
                if (CheckEditable())
                {
                    ecgAmplificationStage = value;
                }
            }
        }
        
        public IEnumerable<EEcgLineFrequencyFilter> EcgLineFrequencyFilterOptions
        {
            get { return new List<EEcgLineFrequencyFilter>(ecgLineFrequencyFilterOptions); }
        }

        //----------------------------------------------------------------------------------
        public EEcgLineFrequencyFilter EcgLineFrequencyFilter
        {
            get { return ecgLineFrequencyFilter; }
            set
            {
                if (CheckEditable())
                {
                    ecgLineFrequencyFilter = value;
                }
            }
        }
        
        /// <summary>
        /// Because the setter is private, only ParseSettingsNode and CopyFrom change this flag. It
        /// starts false and bypasses CheckEditable.
        /// </summary>
        public bool EcgEmgFilterEnable { get; private set; }

        public IEnumerable<EEcgCable> EcgCableOptions
        {
            get { return new List<EEcgCable>(ecgCableOptions); }
        }
        
        //----------------------------------------------------------------------------------
        public EEcgCable EcgCable
        {
            get { return ecgCable; }
            set
            {
                if (CheckEditable())
                {
                    ecgCable = value;
                }
            }
        }

        public IEnumerable<EEcgColorCodingScheme> EcgColorCodingSchemeOptions
        {
            get { return new List<EEcgColorCodingScheme>(ecgColorCodingSchemeOptions); }
        }
        
        //----------------------------------------------------------------------------------
        public EEcgColorCodingScheme EcgColorCodingScheme
        {
            get { return ecgColorCodingScheme; }
            set
            {
                if (CheckEditable())
                {
                    ecgColorCodingScheme = value;
                }
            }
        }

        public IEnumerable<EEcgChannel> EcgChannelOptions
        {
            get
            {
                // A five-lead cable offers every channel except Ecg1, and every other cable
                // offers only Ecg1. Changing the cable does not correct the stored channel.
                if (ecgCable == EEcgCable.FiveLeads)
                {
                    return new List<EEcgChannel>(ecgChannelOptions.Where(ch => ch != EEcgChannel.Ecg1));
                }

                return new List<EEcgChannel>(ecgChannelOptions.Where(ch => ch == EEcgChannel.Ecg1));
            }
        }

        //----------------------------------------------------------------------------------
        public EEcgChannel EcgChannel
        {
            get { return ecgChannel; }
            set
            {
                if (CheckEditable())
                {
                    ecgChannel = value;
                }
            }
        }
        
        //----------------------------------------------------------------------------------
        public EBasicBandwidthMode EcgBasicBandwidthMode
        {
            get { return ecgBasicBandwidthMode; }
            set
            {
                if (CheckEditable())
                {
                    ecgBasicBandwidthMode = value;
                }
            }
        }
        
        //----------------------------------------------------------------------------------
        public bool EcgPacemakerDetectionEnable
        {
            get { return ecgPacemakerDetectionEnable; }
            set
            {
                if (CheckEditable())
                {
                    ecgPacemakerDetectionEnable = value;
                }
            }
        }
        
        //----------------------------------------------------------------------------------
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement settingsNode = null;

            if (SettingType == settingsToStore)
            {
                // Resulting layout: an element named after the setting, holding an ECG element
                // with seven attributes followed by the alarm level's element.
                settingsNode = new XElement(Name);
                var ecgNode = new XElement(EcgSettingsXNodeName);
                // XAttribute writes enums by their names through ToString and writes bools in XML
                // form, which ParseEnum and ParseBoolean read back.
                ecgNode.Add(new XAttribute(PropertyNames.ConnectedCable.ToString(), EcgCable));
                ecgNode.Add(new XAttribute(PropertyNames.SelectedChannel.ToString(), EcgChannel));
                ecgNode.Add(new XAttribute(PropertyNames.AmplificationStage.ToString(), EcgAmplificationStage));
                ecgNode.Add(new XAttribute(PropertyNames.LineFrequencyFilter.ToString(), EcgLineFrequencyFilter));
                ecgNode.Add(new XAttribute(PropertyNames.ColorCodingScheme.ToString(), EcgColorCodingScheme));
                ecgNode.Add(new XAttribute(PropertyNames.EMGFilter.ToString(), EcgEmgFilterEnable));
                ecgNode.Add(new XAttribute(PropertyNames.PacemakerDetect.ToString(), EcgPacemakerDetectionEnable));

                settingsNode.Add(ecgNode);
                // The alarm level serializes itself into its own child element beside the ECG
                // element.
                var alarmNode = AlarmLevel.CreateSettingsNode();
                settingsNode.Add(alarmNode);
            }

            return settingsNode;
        }

        //----------------------------------------------------------------------------------
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (CheckEditable())
            {
                // Only the child element named after this setting is read; if it is absent nothing
                // changes, including the alarm level.
                var settingsNode = settingsRootNode.Element(Name);
                if (settingsNode != null)
                {
                    var ecgNode = settingsNode.Element(EcgSettingsXNodeName);

                    // Without an ECG element, the ECG fields keep their values, but the alarm
                    // level below is still parsed.
                    if (ecgNode != null)
                    {
                        ecgCable = ecgNode.Attribute(PropertyNames.ConnectedCable.ToString()).ParseEnum(EEcgCable.ThreeLeads);
                        // The channel falls back to Ecg1 whatever cable was parsed; nothing here
                        // checks the channel against EcgChannelOptions.
                        ecgChannel = ecgNode.Attribute(PropertyNames.SelectedChannel.ToString()).ParseEnum(EEcgChannel.Ecg1);
                        ecgAmplificationStage = ecgNode.Attribute(PropertyNames.AmplificationStage.ToString()).ParseEnum(EEcgAmplificationStage.Stage2);
                        ecgLineFrequencyFilter = ecgNode.Attribute(PropertyNames.LineFrequencyFilter.ToString()).ParseEnum(EEcgLineFrequencyFilter.Filter50Hz);
                        ecgColorCodingScheme = ecgNode.Attribute(PropertyNames.ColorCodingScheme.ToString()).ParseEnum(EEcgColorCodingScheme.IEC);
                        EcgEmgFilterEnable = ecgNode.Attribute(PropertyNames.EMGFilter.ToString()).ParseBoolean(false);
                        // This value goes through its property, so CheckEditable is evaluated
                        // again, while the fields above are set directly.
                        EcgPacemakerDetectionEnable = ecgNode.Attribute(PropertyNames.PacemakerDetect.ToString()).ParseBoolean(true);
                    }
                    // The alarm element is looked up by the literal name AlarmLevel, which must
                    // match the name AlarmLevel.CreateSettingsNode writes; the result is stored
                    // through the protected setter.
                    AlarmLevel = AlarmLevel.ParseSettingsNode(settingsNode.Element("AlarmLevel"));
                }
            }
        }

        //----------------------------------------------------------------------------------
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var settings = settingsToCopy as EcgMelrotorSettings;
            // Any other SettingsBase, and null, fails the cast; the error is logged and an
            // ArgumentException is thrown before any field changes.
            if (settings == null)
            {
                Logger.Error("{0}.CopyFrom: settingsToCopy was not {0}", GetType().Name);
                throw new System.ArgumentException(string.Format("{0} was not {0}", GetType().Name));
            }
            
            // base.CopyFrom copies the alarm level and the base identity first.
            base.CopyFrom(settingsToCopy);
            
            // All eight ECG values are copied, including the bandwidth mode, which the XML methods
            // never touch.
            ecgCable = settings.EcgCable;
            ecgChannel = settings.EcgChannel;
            ecgAmplificationStage = settings.EcgAmplificationStage;
            ecgLineFrequencyFilter = settings.EcgLineFrequencyFilter;
            EcgEmgFilterEnable = settings.EcgEmgFilterEnable;
            ecgColorCodingScheme = settings.EcgColorCodingScheme;
            ecgBasicBandwidthMode = settings.EcgBasicBandwidthMode;       
            ecgPacemakerDetectionEnable = settings.EcgPacemakerDetectionEnable;
        }
    }
}
