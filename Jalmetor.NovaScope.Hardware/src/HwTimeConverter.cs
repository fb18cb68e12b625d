/*
 * Converts between DateTime, absolute time in units of 1000 ticks, which is 0.1 ms, and 24-bit
 * device counter values. The first counter conversion, or the first one after ResetPcbOffset, sets
 * an offset so that the counter plus the offset equals the current regional time; a second offset,
 * set to the same value, is kept for Portapres time. Each later counter value is mapped by adding
 * its offset and then correcting for counter wraps against the PC clock. A wrap raises
 * TimeRollover only for the main offset. AbsoluteTimeToPcbTime maps the other way, to schedule
 * output samples at future counter values.
 */
using System.Globalization;
using System.Runtime.InteropServices.ComTypes;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware;

public class HwTimeConverter : IHwTimeConverter
{
    /// <summary>
    /// 1000 ticks of 100 ns make one unit of 0.1 ms.
    /// </summary>
    private const long TicksPerTimeUnit = 1000L;

    private readonly bool useStub;
    private double lastLoggedOldSample;
    private int minimizeLogging;
    private readonly object pcbOffsetLock = new();
    /// <summary>
    /// NaN until SetPcbOffset first runs.
    /// </summary>
    private double pcbOffset = double.NaN;
    private double portapresOffset = double.NaN;

    /// <summary>
    /// Starts with an empty handler, so Invoke needs no null check.
    /// </summary>
    public event EventHandler TimeRollover = (_, _) => { };

    public HwTimeConverter(bool useStub) => this.useStub = useStub;

    public bool IsTimeValid { get; private set; }

    public double CurrentAbsoluteTime()
    {
        return DateTimeToAbsoluteTime(SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow);
    }

    public double DateTimeToAbsoluteTime(DateTime dateTime)
    {
        // For example, 1 second is 10,000,000 ticks, which gives 10,000 units.
        return dateTime.Ticks / (double)TicksPerTimeUnit;
    }

    public DateTime AbsoluteTimeToDateTime(double absoluteTime)
    {
        // The cast to long drops any fraction of a unit before the conversion back to ticks.
        return new DateTime(TicksPerTimeUnit * (long)absoluteTime);
    }

    public double TimeSpanToAbsoluteTime(TimeSpan timeSpan)
    {
        return timeSpan.Ticks / (double)TicksPerTimeUnit;
    }

    public TimeSpan AbsoluteTimeToTimeSpan(double absoluteTime)
    {
        return new TimeSpan(TicksPerTimeUnit * (long)absoluteTime);
    }

    public void ResetPcbOffset()
    {
        if (Monitor.TryEnter(pcbOffsetLock, FactorySettings.LockTimeout))
        {
            try
            {
                // Only marks the offsets invalid; the next PcbTimeToAbsoluteTime call recomputes
                // them from the counter it receives.
                IsTimeValid = false;
            }
            finally
            {
                Monitor.Exit(pcbOffsetLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "HwTimeConverter: ResetPcbOffset() failed to obtain lock!");
        }
    }

    internal double FileTimeToAbsoluteTime(FILETIME timestamp)
    {
        // The low word is cast to uint so that its top bit is not sign-extended into the high
        // word.
        var ft = (((long)timestamp.dwHighDateTime << 32) + (uint)timestamp.dwLowDateTime);
        var dt = DateTime.FromFileTime(ft);

        return DateTimeToAbsoluteTime(dt);
    }

    internal double PcbTimeToAbsoluteTime(int currentPcbTime, ESignalSourceIdentifier origin, bool isPortapresTime = false)
    {
        // One counter wrap equals 0x1000000 units, about 28 minutes at 0.1 ms per unit.
        const int pcbTimeRange = 0x01000000; // currentPcbTime is a 24 bit counter
        // A result that lags PC time by more than 0xF00000 units (15/16 of a wrap) is taken as a
        // wrap. One that leads by more than 0xF0000 units (about 98 s) is taken as a sample from
        // before a wrap, but only within 600,000 units (60 s) after the offset's counter start.
        const int rolloverThreshold = 0x00F00000;
        const int oldSampleThreshold = 0x000F0000;
        const int oldSampleWindow = 10 * 60 * 1000;

        var absoluteTime = Double.NaN;

        if (Monitor.TryEnter(pcbOffsetLock, FactorySettings.LockTimeout))
        {
            try
            {
                // See if there is a pc/pcbtime offset already
                // if not: calculate it with the current time and the received pcbtime
                if (IsTimeValid == false)
                {
                    // SetPcbOffset takes the same lock again; Monitor locks are reentrant, so this
                    // nested acquire succeeds.
                    SetPcbOffset(currentPcbTime, origin);
                }

                var abs = CurrentAbsoluteTime();

                if (isPortapresTime)
                {
                    // The second offset is set in SetPcbOffset and moved forward on a wrap below.
                    absoluteTime = currentPcbTime + portapresOffset;
                }
                else
                {
                    absoluteTime = currentPcbTime + pcbOffset;
                }

                // Example: just before a wrap the counter reads 0xFFFFF0; after the wrap it reads
                // 0x10. Then counter plus offset lags PC time by about 0x1000000, which is below
                // -0xF00000, so one full range is added to both the result and the offset.
                var diff = absoluteTime - abs;
                if (!isPortapresTime)
                {
                    if (diff < -rolloverThreshold)
                    {
                        absoluteTime += pcbTimeRange;
                        pcbOffset += pcbTimeRange;

                        var expected = abs - currentPcbTime;
                        Logger.Info(CultureInfo.InvariantCulture, "HwTimeConverter: new pcbOffset: {0}, expected: {1}, diff: {2}, currentPcbTime: {3} (origin: {4})", pcbOffset, expected, expected - pcbOffset, currentPcbTime, origin);

                        // use this to signal stimulus handler to sync up with others for which no rollover occurs
                        TimeRollover.Invoke(this, EventArgs.Empty);
                    }
                    else if (diff > oldSampleThreshold && (abs - pcbOffset) < oldSampleWindow)
                    {
                        // The offset has just been advanced for a wrap, but this sample was
                        // counted before it, so it is moved back one range without changing the
                        // offset.
                        absoluteTime -= pcbTimeRange;

                        // keep track when the last old sample was received
                        if ((abs - lastLoggedOldSample) > oldSampleWindow)
                        {
                            lastLoggedOldSample = abs;
                        }
                    }
                }
                else if (diff < -rolloverThreshold)
                {
                    // The Portapres offset is advanced on its own wrap, without raising
                    // TimeRollover.
                    absoluteTime += pcbTimeRange;
                    portapresOffset += pcbTimeRange;
                }
                else if (diff > oldSampleThreshold && (abs - portapresOffset) < oldSampleWindow)
                {
                    absoluteTime -= pcbTimeRange;
                }
            }
            finally
            {
                Monitor.Exit(pcbOffsetLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "HwTimeConverter: PCBTimeToAbsoluteTime() failed to obtain lock!");
        }

        return absoluteTime;
    }

    internal void SetPcbOffset(int currentPcbTime, ESignalSourceIdentifier origin)
    {
        if (Monitor.TryEnter(pcbOffsetLock, FactorySettings.LockTimeout))
        {
            try
            {
                // Chosen so that this counter value maps to the current time. Both offsets restart
                // from the same value, and diffpcb is the shift from the previous offset, which is
                // NaN on the first call.
                var renew = CurrentAbsoluteTime() - currentPcbTime;
                var diffpcb = renew - pcbOffset;
                pcbOffset = renew;
                portapresOffset = renew;
                IsTimeValid = true;
                Logger.Info(CultureInfo.InvariantCulture, "HwTimeConverter: init pcbOffset: {0}, currentPcbTime: {1}, diff: {2} (origin: {3})", pcbOffset, currentPcbTime, diffpcb, origin);
            }
            finally
            {
                Monitor.Exit(pcbOffsetLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "SetPcbOffset: PCBTimeToAbsoluteTime() failed to obtain lock!");
        }
    }

    internal int AbsoluteTimeToPcbTime(double absoluteTime)
    {
        if (IsTimeValid == false)
        {
            // Without a valid offset, stub mode sets both offsets to the requested time itself, so
            // that time maps to counter 0; otherwise -1 signals that no counter value is
            // available.
            if (useStub)
            {
                pcbOffset = absoluteTime;
                portapresOffset = absoluteTime;
            }
            else
            {
                return -1;
            }
        }

        // In 0.1 ms absolute time units; the log divides by 10 to show ms.
        double timeLeftForSampleUnits = absoluteTime - CurrentAbsoluteTime();

        // A time that is already due gives -1. Only the first of a run of such calls is logged,
        // and the run's count is logged once a future time succeeds.
        if (timeLeftForSampleUnits <= 0)
        {
            if (minimizeLogging++ == 0)
            {
                Logger.Info(CultureInfo.InvariantCulture, "HwTimeConverter: in trouble, time left for analog output sample: " + ((double)timeLeftForSampleUnits / 10.0).ToString() + "ms");
            }

            return -1;
        }

        if (minimizeLogging > 0)
        {
            Logger.Info(CultureInfo.InvariantCulture, "HwTimeConverter: in trouble count: " + minimizeLogging.ToString());
            minimizeLogging = 0;
        }

        // Masks to the 24-bit counter range; for example, a difference of 0x1000005 becomes 5.
        return (int)(absoluteTime - pcbOffset) & 0x00FFFFFF;
    }
}
