/*
 * Moves a DateTime to 23:59:59.999 on the same day, keeping its date and Kind.
 */
using System;

namespace Jalmetor.NovaScope.General.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime EndOfDay(this DateTime dateTime)
        {
            DateTime eod = dateTime;
            // For example, 14:30:15.200 gains 9 h, 29 min, 44 s and 799 ms.
            eod = eod.AddHours(23 - eod.Hour);
            eod = eod.AddMinutes(59 - eod.Minute);
            eod = eod.AddSeconds(59 - eod.Second);
            eod = eod.AddMilliseconds(999 - eod.Millisecond);
            return eod;
        }
    }
}
