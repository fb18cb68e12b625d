using System;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    /// <summary>
    /// General Class for Saving Settings in xml format that have a Minimum and Maximum allowed value.
    /// </summary>
    /// <typeparam name="T">A so called Value type.  Can be anything but the members will be stored
    /// using the passed conversion delegates.</typeparam>
    public class SettingsValueMinMax<T> : SettingsBase
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsValueMinMax{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the Setting.  This will be used in the xml file.</param>
        /// <param name="settingsType">Type of the settings <see cref="ESettingsType"/></param>
        /// <param name="profileSpecific">true if the  settings are profile specific.</param>
        /// <param name="supportedApps">Which applications do support the use of this setting.</param>
        public SettingsValueMinMax(string name, ESettingsType settingsType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingsType, profileSpecific, supportedApps)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsValueMinMax{T}"/> class by copying the passed settings.
        /// </summary>
        /// <param name="other">The settings to copy.</param>
        public SettingsValueMinMax(SettingsValueMinMax<T> other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            // The base constructor has already taken name, type, profile flag and applications;
            // CopyFrom then copies the base state again along with the three values.
            CopyFrom(other);
        }

        /// <summary>
        /// the main value of the settings.
        /// </summary>
        private T actualValue;

        /// <summary>
        /// the maximum (if T is a number) of value property.
        /// </summary>
        private T max;
        
        /// <summary>
        /// the minimum (if T is a number) of value property.
        /// </summary>
        private T min;

        /// <summary>
        /// The Names that are used in the xml file.
        /// </summary>
        enum XmlNames { value, min, max };

        /// <summary>
        /// the main value of the settings.
        /// </summary>
        public T Value
        {
            get { return actualValue; }
            set
            {
                // Writes are silently dropped when the setting is not editable; no exception tells
                // the caller the value was kept.
                if (CheckEditable())
                    actualValue = value;
            }
        }

        /// <summary>
        /// the mimimum (if T is a number) of value property.
        /// </summary>
        public T Min
        {
            get { return min; }
            set
            {
                if (CheckEditable())
                    min = value;
            }
        }

        /// <summary>
        /// the maximum (if T is a number) of value property.
        /// </summary>
        public T Max
        {
            get { return max; }
            set
            {
                if (CheckEditable())
                    max = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the setting is in use; an unused setting is not
        /// written to the settings file.
        /// </summary>
        public bool IsUsed { get; set; } = true;

        /// <summary>
        /// The values this setting stores for the given settings type: its value, when it is in
        /// use and of that type.
        /// </summary>
        public IEnumerable<T> GetSettingsChildren(ESettingsType settingsToStore)
        {
            if (IsUsed && IsSettingType(settingsToStore))
            {
                yield return Value;
            }
        }

        /// <summary>
        /// CopyFrom will overwrite the settings from these settings with another <see cref="SettingsBase"/>(-derived) instance
        /// of the same type.
        /// </summary>
        /// <param name="settingsToCopy">The settings to be copied from.</param>
        /// <exception cref="ArgumentException">settingsToCopy is not of same type (<see cref="SettingsValueMinMax{T}"/>).</exception>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            // A null argument also fails this cast, so null is reported as the same
            // ArgumentException as a wrong type.
            SettingsValueMinMax<T> other = settingsToCopy as SettingsValueMinMax<T>;
            if (other == null)
            {
                Jalmetor.NovaScope.Logging.Logger.Error("SettingsValueMinMax.CopyFrom: settingsToCopy was not SettingsValueMinMax");
                throw new ArgumentException("SettingsValueMinMax was not SettingsValueMinMax");
            }

            // The base state is copied only after the type check passes, so a rejected argument
            // leaves this instance unchanged.
            base.CopyFrom(settingsToCopy);

            // The fields are assigned directly rather than through the properties, so the copy is
            // made even when CheckEditable would reject edits.
            actualValue = other.actualValue;
            min = other.min;
            max = other.max;
            IsUsed = other.IsUsed;
        }

        /// <summary>
        /// Delegate used to parse from Xml attribute to the type <typeparamref name="T"/>.
        /// </summary>
        public delegate T Parse(XAttribute attribute);

        /// <summary>
        /// AddSettingsNode adds this settings to the passed <paramref name="settingsRootNode"/>.
        /// </summary>
        /// <param name="settingsRootNode">The settings root node to add this settings to.</param>
        /// <param name="toXmlString">Delegate used to convert from type <typeparamref name="T"/> to Xml string.</param>
        /// <returns>
        /// Returns <c>true</c> if these settings have been added, otherwise <c>false</c>.
        /// </returns>
        public bool AddSettingsNode(XElement settingsRootNode, ToStringValue toXmlString)
        {
            bool settingsAdded = false;

            // Unused settings and a null root node write nothing and return false, so callers can
            // tell a skipped setting from a written one.
            if (IsUsed && settingsRootNode != null)
            {
                XElement newNode = new XElement(Name);
                // The attribute names come from the XmlNames enum, so renaming an enum member
                // changes the file format and breaks reading files already saved.
                newNode.Add(new XAttribute(XmlNames.value.ToString(), toXmlString(Value)));
                newNode.Add(new XAttribute(XmlNames.min.ToString(), toXmlString(Min)));
                newNode.Add(new XAttribute(XmlNames.max.ToString(), toXmlString(Max)));

                settingsRootNode.Add(newNode);
                settingsAdded = true;
            }

            return settingsAdded;
        }

        /// <summary>
        /// Delegate used to convert type <typeparamref name="T"/> to Xml string .
        /// </summary>
        public delegate string ToStringValue(T obj);

        /// <summary>
        /// ParseSettingsNode assigns the values from the <paramref name="settingsRootNode"/>
        /// to this settings of type <typeparamref name="T"/>.
        /// </summary>
        /// <param name="settingsRootNode">The settings root node from which the node with the member name was saved.</param>
        /// <param name="parse">Delegate used to parse from Xml attribute to the type <typeparamref name="T"/>.</param>
        public void ParseSettingsNode(XElement settingsRootNode, Parse parse)
        {
            if (CheckEditable())
            {
                // With no child element of this Name, all three values are left as they were, so a
                // missing node keeps the current settings instead of resetting them.
                var node = settingsRootNode.Element(Name);
                if (node != null)
                {
                    // Each setter below passes through CheckEditable again, so a read-only
                    // instance leaves Value, Min and Max unchanged here as well as in the outer
                    // check.
                    Value = parse(node.Attribute(XmlNames.value.ToString()));
                    // No check is made that Min is not greater than Max or that Value lies between
                    // them; the parsed values are taken as they are.
                    Min = parse(node.Attribute(XmlNames.min.ToString()));
                    Max = parse(node.Attribute(XmlNames.max.ToString()));
                }
            }
        }
    }
}
