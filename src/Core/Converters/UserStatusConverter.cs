using System;
using System.Globalization;
using zenvevan.Resources;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A user's Active flag as text: the active label for an active user, nothing otherwise.
    /// </summary>
    public class UserStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool active && active ? AppResources.userActive : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
