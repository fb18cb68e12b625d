using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    /// <summary>
    /// A derived SettingsSet class that stores value types like <seealso cref="System.Double"/>,
    /// <seealso cref="System.Int32"/>, <seealso cref="System.Int64"/> in its List of classes .
    /// </summary>
    /// <typeparam name="T">The type of value to be stored in this set</typeparam>
    public class SettingsValueTypeSet<T> : SettingsSet<T> where T : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsValueTypeSet{T}"/> class as a writable set.
        /// </summary>
        /// <param name="name">The name of the Setting.  This will be used in the xml file.</param>
        /// <param name="settingType">Type of the setting.</param>
        public SettingsValueTypeSet(string name, ESettingsType settingType)
            : base(name, settingType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsValueTypeSet{T}" /> class.
        /// with the readonly set of the passed array.
        /// </summary>
        /// <param name="name">The name of the Setting.  This will be used in the xml file.</param>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="array">The array used as the readonly set.</param>
        protected SettingsValueTypeSet(string name, ESettingsType settingType, params T[] array)
            : base(name, settingType, array)
        {
        }

        /// <summary>
        /// doesn't do anything because we are only working with structures and values that don't
        /// change and therefore there is no need to protect set from changes.
        /// </summary>
        protected override void MakeSetReadOnly()
        {
        }
    }
}
