/*
 * A named list of strings that can be copied from another instance of the same type. The copy
 * constructor takes another instance, which is the shape SettingSource.CreateCopy looks for.
 */
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public class SettingsStringList : SettingsList<string>
    {
        public SettingsStringList(string name, ESettingsType settingType) : base(name, settingType) { }

        public SettingsStringList(SettingsStringList other) : base(other.Name, other.SettingType)
        {
            CopyFrom(other);
        }

        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            // A null argument or a settings object of another type fails the cast and throws
            // before anything is copied.
            var settings = settingsToCopy as SettingsStringList;
            if (settings == null)
            {
                Logger.Error("SettingsStringList.CopyFrom: settingsToCopy was not SettingsStringList");
                throw new System.ArgumentException("SettingsStringList was not SettingsStringList");
            }

            base.CopyFrom(settingsToCopy);
            // Existing items are replaced by the source items after the base copy.
            var items = settings.Settings.ToArray();
            this.Settings.Clear();
            this.Settings.AddRange(items);
        }

        /// <summary>
        /// Left empty: strings cannot be changed, so the items have nothing to freeze.
        /// </summary>
        protected override void MakeListReadOnly()
        {
        }
    }
}
