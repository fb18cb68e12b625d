/*
 * Converts between DateTime, TimeSpan, milliseconds and a time unit of 0.1 ms. It also holds a
 * base moment for turning absolute unit times into times relative to construction or the last
 * Reset.
 */
using System;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model
{
    public class TimeConverter
    {
        private const long TimeUnitsPerMillisecond = 10;
        private const long TicksPerTimeUnit = 1000;

        public TimeConverter()
        {
            Reset();
        }

        public double RelativeTimeBase { get; set; }
        private int PreviousPcbTime { get; set; }

        public static double DateTimeToAbsoluteTime(DateTime dateTime)
        {
            // timeInUnits = ms * 10 (1 ms = 10 units)
            return dateTime.Ticks / TicksPerTimeUnit;
        }


        /// <summary>
        /// Any fraction of a unit is dropped before each unit is scaled back to 1000 ticks.
        /// </summary>
        public static DateTime AbsoluteTimeToDateTime(double absoluteTime)
        {
            // timeInTicks = ms * 10000 (so ms to timespan: ticks
            return new DateTime(TicksPerTimeUnit * (long)absoluteTime);
        }


        /// <summary>
        /// Integer division drops sub-unit ticks; for example, 15,999 ticks give 15 units.
        /// </summary>
        public static double TimeSpanToRelativeTime(TimeSpan timeSpan)
        {
            return timeSpan.Ticks / TicksPerTimeUnit;
        }


        public static double RelativeTimeToMilliseconds(double relativeTime)
        {
            return relativeTime / TimeUnitsPerMillisecond;
        }

        public static double MillisecondsToRelativeTime(double milliseconds)
        {
            return milliseconds * TimeUnitsPerMillisecond;
        }


        public static TimeSpan RelativeTimeToTimeSpan(double relativeTime)
        {
            return new TimeSpan(TicksPerTimeUnit * (long)relativeTime);
        }


        public void Reset()
        {
            var regionalSettings =
                SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings");
            // The base is the current time in the regional time zone.
            RelativeTimeBase = DateTimeToAbsoluteTime(regionalSettings.CurrentTimeZoneNow);
        }


        public int AbsoluteTimeToRelativeTime(double absoluteTime)
        {
            // The difference is truncated to int, which covers about 59.6 hours on either side of
            // the base (2,147,483,647 units / 10 / 1000 / 3600).
            return (int)(absoluteTime - RelativeTimeBase);
        }


        public double RelativeTimeToAbsoluteTime(double relativeTime)
        {
            return RelativeTimeBase + relativeTime;
        }
    }
}
