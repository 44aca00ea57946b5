using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The background of an answer button: grey once answered, the app's blue while it can be used.
    /// </summary>
    public class BackgroundColorEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The blue is App.xaml's p_DarkBlue.
            return value is bool answered && answered ? Color.FromHex(ApiConstants.p_Gray) : Color.FromHex("#15375E");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
