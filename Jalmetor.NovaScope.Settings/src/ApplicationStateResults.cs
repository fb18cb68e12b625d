/*
 * Holds an application state and a replay data directory as one named setting, and maps them to
 * and from an XML element named after the setting. Both values become attributes of that element,
 * so CreateSettingsNode and ParseSettingsNode must use the same element name and attribute names
 * for a stored file to read back. Writes through the properties and through parsing take effect
 * only when CheckEditable returns true. The copy constructor hands the source's identity to the
 * base and then fills the values through CopyFrom.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    //--------------------------------------------------------------------------------------
    public class ApplicationStateResults : SettingsBase, ISettings
    {
        const string StateXAttributeName = "State";
        const string ReplayDataDirectoryXAttributeName = "ReplayDataDirectory";

        /// <summary>
        /// Holds the enum's default value until it is parsed, copied or set; parsing passes Idle as
        /// the fallback.
        /// </summary>
        EApplicationState state;
        string replayDataDirectory = string.Empty;

        //----------------------------------------------------------------------------------
        public ApplicationStateResults(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {}

        //----------------------------------------------------------------------------------
        public ApplicationStateResults(ApplicationStateResults other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            CopyFrom(other);
        }

        //----------------------------------------------------------------------------------
        public EApplicationState State
        {
            get { return state; }
            set
            {
                // The value is stored only when CheckEditable returns true; otherwise the
                // assignment is skipped and the old state remains.
                if (CheckEditable())
                {
                    state = value;
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string ReplayDataDirectory
        {
            get { return replayDataDirectory; }
            set
            {
                if (CheckEditable())
                {
                    replayDataDirectory = value;
                }
            }
        }

        //----------------------------------------------------------------------------------
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement settingsNode = null;

            // Returns null when this setting belongs to a different settings type than the one
            // being stored, so callers must skip null results.
            if (SettingType == settingsToStore)
            {
                settingsNode = new XElement(Name);
                // XAttribute writes the enum by its name through ToString, which is the text
                // ParseEnum reads back.
                settingsNode.Add(new XAttribute(StateXAttributeName, State));
                // XAttribute does not accept a null value, so ReplayDataDirectory must be non-null
                // when the node is built.
                settingsNode.Add(new XAttribute(ReplayDataDirectoryXAttributeName, ReplayDataDirectory));
            }

            return settingsNode;
        }

        //----------------------------------------------------------------------------------
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (CheckEditable())
            {
                // A null root gives null here through ?., so a missing root and a missing child
                // element both leave the fields unchanged.
                settingsRootNode = settingsRootNode?.Element(Name);
                if (settingsRootNode != null)
                {
                    // The fields are assigned directly because one CheckEditable call above
                    // already covers both values.
                    state = settingsRootNode.Attribute(StateXAttributeName).ParseEnum(EApplicationState.Idle);
                    replayDataDirectory = settingsRootNode.Attribute(ReplayDataDirectoryXAttributeName).ParseString(string.Empty, true);
                }
            }
        }

        //----------------------------------------------------------------------------------
        public sealed override void CopyFrom(SettingsBase settingsToCopy)
        {
            var settings = settingsToCopy as ApplicationStateResults;
            // Any other SettingsBase, and null, fails the cast; the error is logged and an
            // ArgumentException is thrown before any field changes.
            if (settings == null)
            {
                Logger.Error("{0}.CopyFrom: settingsToCopy was not {0}", nameof(ApplicationStateResults));
                throw new ArgumentException(string.Format("settingsToCopy was not {0}", nameof(ApplicationStateResults)));
            }
            // The base identity is copied first, then the source's private fields are read
            // directly.
            base.CopyFrom(settingsToCopy);
            state = settings.state;
            replayDataDirectory = settings.replayDataDirectory;
        }
   }
}
