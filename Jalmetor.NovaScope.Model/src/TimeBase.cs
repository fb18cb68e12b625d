/*
 * Computes the time the display shows, in units of 0.1 ms, for live, playback and review modes.
 * UpdateMode sets the mode and its reference value, and the Pause setter freezes or resumes the
 * clock. ScreenTime reads the current time plus playbackOffsetUnits, while ActualTime leaves out
 * the offset. In review both return the fixed measurement end; while paused, both start from
 * pauseMoment instead of the current time.
 */
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Model
{
    public class TimeBase
    {
        /// <summary>
        /// Holds 10000 units, since one second is 10,000,000 ticks divided by 1000.
        /// </summary>
        private readonly double oneSecInUnits;
        private ETimeBaseMode actualMode = ETimeBaseMode.Live;
        /// <summary>
        /// Live delay in seconds, set by UpdateMode in live mode and reused when a live pause ends.
        /// </summary>
        private double liveDelaySec;
        private double measurementEndUnits;
        private bool paused;

        private double pauseMoment;
        private double playbackOffsetUnits;

        public TimeBase()
        {
            playbackOffsetUnits = 0;
            oneSecInUnits = TimeConverter.TimeSpanToRelativeTime(new System.TimeSpan(0, 0, 0, 1)); // one second
            paused = false;
            // pauseMoment starts at the current time, so it has a value before the first pause.
            pauseMoment = TimeConverter.DateTimeToAbsoluteTime(Settings.SettingsManager.Instance
                .GetSettingOnly<Settings.RegionalSettings>(
                    "RegionalSettings").CurrentTimeZoneNow);
        }

        public double ScreenTime
        {
            get
            {
                double screenTime;
                if (actualMode == ETimeBaseMode.Review)
                {
                    screenTime = measurementEndUnits;
                }
                else
                {
                    // For example, live mode with a 2 s delay gives an offset of -20000, so
                    // ScreenTime trails the current time by 2 s.
                    if (paused)
                    {
                        screenTime = pauseMoment + playbackOffsetUnits;
                    }
                    else
                    {
                        screenTime = TimeConverter.DateTimeToAbsoluteTime(
                                         Settings.SettingsManager.Instance
                                             .GetSettingOnly<Settings.RegionalSettings>(
                                                 "RegionalSettings").CurrentTimeZoneNow) +
                                     playbackOffsetUnits;
                    }
                }

                return screenTime;
            }
        }


        /// <summary>
        ///     Returns the (absolute) time moment that corresponds to the screen time(so ScreenTime &lt; Actual Time)
        /// </summary>
        public double ActualTime
        {
            get
            {
                double actualTime;
                if (actualMode == ETimeBaseMode.Review)
                {
                    actualTime = measurementEndUnits;
                }
                else
                {
                    if (paused)
                    {
                        actualTime = pauseMoment;
                    }
                    else
                    {
                        actualTime = TimeConverter.DateTimeToAbsoluteTime(Settings.SettingsManager.Instance.GetSettingOnly<Settings.RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);
                    }
                }

                return actualTime;
            }
        }


        public bool Pause
        {
            get => paused;
            set
            {
                if (paused != value)
                {
                    paused = value;
                    if (paused)
                    {
                        pauseMoment = TimeConverter.DateTimeToAbsoluteTime(
                            Settings.SettingsManager.Instance.GetSettingOnly<Settings.RegionalSettings>(
                                "RegionalSettings").CurrentTimeZoneNow);
                    }
                    else
                    {
                        // Resuming in live mode discards the paused span and returns to the
                        // configured delay behind now.
                        if (actualMode == ETimeBaseMode.Live)
                        {
                            playbackOffsetUnits = -oneSecInUnits * liveDelaySec;
                        }
                        else
                        {
                            var offset = TimeConverter.DateTimeToAbsoluteTime(Settings.SettingsManager.Instance
                                             .GetSettingOnly<Settings.RegionalSettings>(
                                                 "RegionalSettings").CurrentTimeZoneNow) - pauseMoment;
                            // In other modes the paused length is subtracted from the offset, so playback
                            // picks up where it stopped. For example, pausing for 2 s subtracts 20000
                            // units.
                            playbackOffsetUnits -= offset;
                        }
                    }
                }
            }
        }


        public void UpdateMode(ETimeBaseMode currentMode, double timeReference)
        {
            actualMode = currentMode;

            switch (actualMode)
            {
                case ETimeBaseMode.Live:
                    // In live mode, timeReference is the delay in seconds.
                    liveDelaySec = timeReference;
                    playbackOffsetUnits = -oneSecInUnits * liveDelaySec;
                    break;

                case ETimeBaseMode.Playback:
                    // In playback, timeReference is an absolute time and the offset is its
                    // distance from now, so ScreenTime starts at that moment and then runs with
                    // the clock. For example, a reference 60 s in the past gives -600000 units.
                    playbackOffsetUnits =
                        TimeConverter.TimeSpanToRelativeTime(TimeConverter.AbsoluteTimeToDateTime(timeReference) -
                                Settings.SettingsManager.Instance.GetSettingOnly<Settings.RegionalSettings>(
                                        "RegionalSettings")
                                    .CurrentTimeZoneNow);
                    break;

                case ETimeBaseMode.Review:
                    // In review, timeReference is the measurement end, which both times return
                    // until the mode changes.
                    measurementEndUnits = timeReference;
                    break;
            }
        }
    }
}
