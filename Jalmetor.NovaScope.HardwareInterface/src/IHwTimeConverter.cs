namespace Jalmetor.NovaScope.HardwareInterface
{
    using System;

    /// <summary>
    /// Interface representing a timeconverter.
    /// </summary>
    public interface IHwTimeConverter
    {
        /// <summary>
        /// Event for handling the DateTime rollover.
        /// </summary>
        event EventHandler TimeRollover;

        /// <summary>
        /// Converts the given instrument time to DateTime.
        /// </summary>
        /// <param name="absoluteTime">the absolute time from the instrument as reference to current start measurement</param>
        /// <returns>The resulting DateTime value</returns>
        DateTime AbsoluteTimeToDateTime(double absoluteTime);

        /// <summary>
        /// Converts the given value from DateTime to instrument time format based in the time since start measuring.
        /// </summary>
        /// <param name="dateTime">The DateTime value</param>
        /// <returns>The resulting instrument time</returns>
        double DateTimeToAbsoluteTime(DateTime dateTime);

        /// <summary>
        /// Get the current Instrument internal time.
        /// </summary>
        /// <returns>The absolute time in milliseconds.</returns>
        double CurrentAbsoluteTime();

        /// <summary>
        /// Get the TimeSpan based on an absolute Time value.
        /// </summary>
        /// <param name="absoluteTime">The instrument's absolute time</param>
        /// <returns>the TimeSpan</returns>
        TimeSpan AbsoluteTimeToTimeSpan(double absoluteTime);

        /// <summary>
        /// Converts a TimeSpan into a hardware absolute time value in milliseconds.
        /// </summary>
        /// <param name="timeSpan">The TimeSpan which will be converted</param>
        /// <returns>the absolute time valud in milliseconds.</returns>
        double TimeSpanToAbsoluteTime(TimeSpan timeSpan);
    }
}
