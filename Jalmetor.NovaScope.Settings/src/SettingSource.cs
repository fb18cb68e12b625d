/*
 * Holds one settings object of type T behind the untyped base and keeps it read-only. A new value
 * can come from the typed setter or from SetSetting. Either way the value is frozen, stored, and
 * then the base raises SettingChanged. CreateCopy builds a fresh T from the current value through
 * T's constructor that takes a T. That gives callers an instance they can fill and pass back
 * through SetSetting.
 */
using System;
using System.Reflection;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Settings
{
    public class SettingSource<T> : SettingSourceBase where T : SettingsBase
    {
        public SettingSource(T setting) : base(setting)
        {
        }

        public T Setting
        {
            get 
            {
                // The base stores the value untyped, so it is cast back here. A value of another
                // type throws instead of returning null.
                var settingAsT = SettingAsBase as T;
                if (settingAsT == null)
                {
                    throw new NullReferenceException($"Setting was not of type T: {typeof(T)}");
                }

                return settingAsT;
            }
            set
            {
                // The value is frozen before it is stored, so no holder of Setting can change the
                // shared instance. A null value throws here, before anything is stored.
                value.MakeReadOnly();
                
                SettingAsBase = value;
                // The event is raised only after storing, so handlers that read Setting see the
                // new value.
                this.OnSettingChanged();
            }
        }

        public override SettingsBase CreateCopy()
        {
            // Reflection finds only a public instance constructor with exactly one parameter of
            // type T. Any T without one fails here with a logged error.
            Type[] constructorTypes = { typeof(T) };
            ConstructorInfo ci = typeof(T).GetConstructor(constructorTypes);
            if (ci == null)
            {
                Logger.Error($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but constructorInfo was not found");
                throw new NullReferenceException($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but constructorInfo was not found");
            }
            object[] parameters = { this.Setting };
            T newSetting = ci.Invoke(parameters) as T;
            if (newSetting == null)
            {
                Logger.Error($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but resulted in null");
                throw new NullReferenceException($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but resulted in null");
            }
            
            return newSetting;
        }

        public override void SetSetting(SettingsBase setting)
        {
            // A null argument or one of another settings type fails the cast and throws. A valid
            // one goes through the setter, so it is frozen and the event fires.
            var newSetting = setting as T;
            if (newSetting == null)
            {
                throw new NullReferenceException($"SettingSource: Setting was not of type {typeof(T)}");
            }
            this.Setting = newSetting;
        }
    }
}
