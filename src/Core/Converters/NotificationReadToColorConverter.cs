using System;
using System.Globalization;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The background of a notification: highlighted until it has been read.
    /// </summary>
    public class NotificationReadToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The highlight is App.xaml's p_LightGray.
            return value is DateTime ? Color.White : Color.FromHex("#E6E9ED");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
