/*
 * A named set of unique, ordinally sorted strings.
 */
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public class SettingsStringSet : SettingsSet<string>
    {
        public SettingsStringSet(string name, ESettingsType settingType) : base(name, settingType) { }

        /// <summary>
        /// Left empty: strings cannot be changed in place.
        /// </summary>
        protected override void MakeSetReadOnly()
        {
        }
    }

}
