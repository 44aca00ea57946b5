/*
 * Only a boxed true gives the red hex colour from ApiConstants. False, null or any non-bool value
 * gives transparent, so the container's own background shows through.
 */
using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The background of an overdue item.
    /// </summary>
    public class IsOverdueBackgroundColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool overdue && overdue ? Color.FromHex(ApiConstants.p_Red) : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
