/*
 * Stores a company name and a department name as one named setting and maps them to and from an
 * XML element carrying Name and Department attributes. The class is sealed; its copy constructor
 * passes the other instance's identity to the base and then copies the two names through CopyFrom.
 * Writes through the properties and through parsing take effect only when CheckEditable returns
 * true. CreateSettingsNode returns null for any settings type other than this setting's own.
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
    public sealed class CompanySettings : SettingsBase, ISettings
    {
        /// <summary>
        /// This attribute is called Name, while the element itself is named after the setting's
        /// Name property; the two values are unrelated.
        /// </summary>
        const string NameXAttributeName = "Name";
        const string DepartmentXAttributeName = "Department";

        string companyName = string.Empty;
        string departmentName = string.Empty;

        //----------------------------------------------------------------------------------
        public CompanySettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {}

        //----------------------------------------------------------------------------------
        public CompanySettings(CompanySettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            CopyFrom(other);
        }

        //----------------------------------------------------------------------------------
        public string CompanyName
        {
            get { return companyName; }
            set
            {
                // When CheckEditable returns false the new name is dropped and the old one
                // remains.
                if (CheckEditable())
                {
                    companyName = value;
                }
            }
        }

        //----------------------------------------------------------------------------------
        public string DepartmentName
        {
            get { return departmentName; }
            set
            {
                if (CheckEditable())
                {
                    departmentName = value;
                }
            }
        }

        //----------------------------------------------------------------------------------
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement settingsNode = null;

            // Null is returned for any other settings type, which tells the caller that this
            // setting is not part of the file being written.
            if (SettingType == settingsToStore)
            {
                settingsNode = new XElement(Name);
                settingsNode.Add(new XAttribute(NameXAttributeName, CompanyName));
                // Both strings must be non-null here, because XAttribute rejects a null value.
                settingsNode.Add(new XAttribute(DepartmentXAttributeName, DepartmentName));
            }

            return settingsNode;
        }

        //----------------------------------------------------------------------------------
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (CheckEditable())
            {
                // The child element is looked up by Name, the same name CreateSettingsNode
                // writes it under; both must match for the values to round-trip.
                settingsRootNode = settingsRootNode?.Element(Name);
                if (settingsRootNode != null)
                {
                    // Each attribute passes string.Empty as its fallback; an element that is
                    // missing altogether leaves both names as they were.
                    companyName = settingsRootNode.Attribute(NameXAttributeName).ParseString(string.Empty);
                    departmentName = settingsRootNode.Attribute(DepartmentXAttributeName).ParseString(string.Empty);
                }
            }
        }

        //----------------------------------------------------------------------------------
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var settings = settingsToCopy as CompanySettings;
            // Any other SettingsBase, and null, fails the cast; the error is logged and an
            // ArgumentException is thrown before any field changes.
            if (settings == null)
            {
                Logger.Error("{0}.CopyFrom: settingsToCopy was not {0}", GetType().Name);
                throw new ArgumentException(string.Format("{0} was not {0}", GetType().Name));
            }

            // The base fields are copied first, then both names are read through the source's
            // getters.
            base.CopyFrom(settingsToCopy);
            companyName = settings.CompanyName;
            departmentName = settings.DepartmentName;
        }
    }
}
