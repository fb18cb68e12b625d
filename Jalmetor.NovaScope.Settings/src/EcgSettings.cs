/*
 * Abstract base for ECG settings that owns one AlarmLevel holding a priority and a lower and an
 * upper bound. The bound setters replace the whole AlarmLevel with a new one that keeps the
 * priority and the other bound. Derived classes can swap the level wholesale through the protected
 * AlarmLevel property after parsing. Every change first passes CheckEditable.
 */
using System;
using System.Collections.ObjectModel;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public abstract class EcgSettings : SettingsBase
    {
        AlarmLevel ecgAlarmLevel;

        //----------------------------------------------------------------------------------
        protected EcgSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            // A new setting starts with priority None and bounds 30 to 100.
            ecgAlarmLevel = new AlarmLevel(EAlarmPriority.None, 30, 100);
        }

        //----------------------------------------------------------------------------------
        protected EcgSettings(EcgSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            // CopyFrom is virtual, so for a derived instance this runs the most derived override,
            // which reaches this class's copy through base.CopyFrom.
            CopyFrom(other);
        }

        //----------------------------------------------------------------------------------
        public bool IsBoundaryValid { get { return ecgAlarmLevel.IsBoundaryValid; } }

        //----------------------------------------------------------------------------------
        public AlarmLevel EcgAlarmLevel { get { return ecgAlarmLevel; } }

        //----------------------------------------------------------------------------------
        public int EcgAlarmLowerBound
        {
            get { return ecgAlarmLevel.LowerBound; }
            set
            {
                if (CheckEditable())
                {
                    // Example: with bounds 30 to 100, setting 40 builds AlarmLevel(priority, 40,
                    // 100). The new pair is not checked here; IsBoundaryValid reports whether it
                    // holds.
                    ecgAlarmLevel = new AlarmLevel(ecgAlarmLevel.Priority, value, ecgAlarmLevel.UpperBound);
                }
            }
        }

        //----------------------------------------------------------------------------------
        public int EcgAlarmUpperBound
        {
            get { return ecgAlarmLevel.UpperBound; }
            set
            {
                if (CheckEditable())
                {
                    ecgAlarmLevel = new AlarmLevel(ecgAlarmLevel.Priority, ecgAlarmLevel.LowerBound, value);
                }
            }
        }

        //----------------------------------------------------------------------------------
        protected AlarmLevel AlarmLevel
        {
            get 
            { 
                return ecgAlarmLevel; 
            }
            set 
            {
                if (CheckEditable())
                {
                    ecgAlarmLevel = value;
                }
            }
        }

        //----------------------------------------------------------------------------------
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            var settings = settingsToCopy as EcgSettings;
            // Any other SettingsBase, and null, fails the cast; the error is logged and an
            // ArgumentException is thrown before any field changes.
            if (settings == null)
            {
                Logger.Error("{0}.CopyFrom: settingsToCopy was not {0}", nameof(EcgSettings));
                throw new ArgumentException(string.Format("{0} was not {0}", nameof(EcgSettings)));
            }
            base.CopyFrom(settingsToCopy);
            // The source's AlarmLevel object is assigned as it is, after the base fields have been
            // copied.
            ecgAlarmLevel = settings.AlarmLevel;
        }
    }
}
