using System;
using System.Globalization;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A user's Active flag as the active or inactive user icon.
    /// </summary>
    public class UserStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool active && active ? "user_active.png" : "user_inactive.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
