/*
 * Formats a DateTime with the short date-and-time pattern "g" of Settings.CultureInfo, ignoring
 * the binding's culture argument. Anything else, including null, gives an empty string.
 */
using System;
using System.Globalization;
using zenvevan.Core.Helpers;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A date and time written short, in the user's culture.
    /// </summary>
    public class DateFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("g", Settings.CultureInfo) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
