/*
 * Untyped base for a settings source: it holds the current settings object, keeps it read-only and
 * announces replacements through SettingChanged.
 */
using System;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Settings
{
    public abstract class SettingSourceBase
    {
        /// <summary>
        /// The empty default handler means raising the event works even when nobody has subscribed.
        /// </summary>
        public event EventHandler SettingChanged = (_, _) => { };

        protected SettingSourceBase(SettingsBase setting)
        {
            // The initial value is frozen as well, so every stored value is read-only.
            setting.MakeReadOnly();
            this.SettingAsBase = setting;
        }

        public SettingsBase SettingAsBase { get; protected set; }

        protected void OnSettingChanged()
        {
            this.SettingChanged(this, EventArgs.Empty);
        }

        public abstract SettingsBase CreateCopy();
        public abstract void SetSetting(SettingsBase setting);
    }
}
