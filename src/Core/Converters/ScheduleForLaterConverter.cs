/*
 * Compares against the device's local clock at the moment of conversion. The result is not
 * refreshed by itself when that time passes. Null and non-DateTime values give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True for a date still to come.
    /// </summary>
    public class ScheduleForLaterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date && date > DateTime.Now;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
