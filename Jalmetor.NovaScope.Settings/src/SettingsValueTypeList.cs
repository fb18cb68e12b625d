using System.Collections.Generic;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    /// <summary>
    /// A derived new SettingsList class that stores value types like <seealso cref="System.Double"/>,
    /// <seealso cref="System.Int32"/>, <seealso cref="System.Int64"/> in its List of classes .
    /// </summary>
    /// <typeparam name="T">The type of Enum or ValueType to be stored in this list</typeparam>
    public class SettingsValueTypeList<T> : SettingsList<T> where T : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsValueTypeList{T}" /> class as writable list.
        /// </summary>
        /// <param name="name">The name of the Setting.  This will be used in the xml file.</param>
        /// <param name="settingType">Type of the settings <see cref="ESettingsType"/></param>
        public SettingsValueTypeList(string name, ESettingsType settingType)
            : base(name, settingType)
        {
        }

        /// <summary>
        /// Copies all the values from the other list.
        /// </summary>
        /// <param name="other">The other list.</param>
        public SettingsValueTypeList(SettingsValueTypeList<T> other) : base(other.Name, other.SettingType, other.Settings)
        {
        }

        /// <summary>
        /// doesn't do anything because the Settings don't change their values
        /// </summary>
        protected override void MakeListReadOnly()
        {
        }
    }
}
