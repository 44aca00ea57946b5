using System;

namespace zenvevan.Core.Extensions
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Hours, minutes and seconds as "hh:mm:ss", the hours counted past 24 (26h 5m gives
        /// "26:05:00"), the format of the other task times.
        /// </summary>
        public static string ToCustomHourMinutes(this TimeSpan timeSpan)
        {
            return Math.Abs((int)timeSpan.TotalHours).ToString().PadLeft(2, '0') + ":" +
                   Math.Abs(timeSpan.Minutes).ToString().PadLeft(2, '0') + ":" +
                   Math.Abs(timeSpan.Seconds).ToString().PadLeft(2, '0');
        }
    }
}
