using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public class SettingsStringList : SettingsList<string>
    {
        public SettingsStringList(string name, ESettingsType settingType) : base(name, settingType) { }

        /// <summary>
        /// Copy constructor that CreateCopy depends on.
        /// </summary>
        public SettingsStringList(SettingsStringList other) : base(other.Name, other.SettingType)
        {
            CopyFrom(other);
        }

        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var settings = settingsToCopy as SettingsStringList;
            if (settings == null)
            {
                Logger.Error("SettingsStringList.CopyFrom: settingsToCopy was not SettingsStringList");
                throw new System.ArgumentException("SettingsStringList was not SettingsStringList");
            }

            base.CopyFrom(settingsToCopy);
            // Items are appended after the base copy, so the target list is expected to be empty,
            // as it is in the copy constructor.
            this.Settings.AddRange(settings.Settings);
        }

        /// <summary>
        /// Nothing extra to freeze; the base editable flag does it.
        /// </summary>
        protected override void MakeListReadOnly()
        {
        }
    }
}
