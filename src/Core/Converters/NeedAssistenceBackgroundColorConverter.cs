/*
 * Only a boxed true paints the orange hex colour from ApiConstants. False, null or any non-bool
 * value gives a transparent background, letting whatever is beneath show through.
 */
using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The background of an item that needs assistance.
    /// </summary>
    public class NeedAssistenceBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool needAssistence && needAssistence ? Color.FromHex(ApiConstants.p_Orange) : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
