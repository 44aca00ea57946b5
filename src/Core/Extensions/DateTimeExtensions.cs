using System;
using System.Globalization;
using zenvevan.Models.Constants;

namespace zenvevan.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Fills a "... on {0} at {1}" text with the date and the time, written in the given
        /// culture.
        /// </summary>
        public static string TranslateDate(this DateTime? date, string format, CultureInfo culture)
        {
            return string.Format(format,
                date.Value.ToString(ApiConstants.LongDateFormat, culture),
                date.Value.ToString(ApiConstants.ShortHoursFormat, culture));
        }
    }
}
