/*
 * Picks one of three icon files from a confirmation value: all, some, or otherwise none.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// How many assigned users confirmed a task (ConfirmationTaskUsers) as its icon.
    /// </summary>
    public class ConfirmTaskImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 accepts an int, an enum or a numeric string, while a non-numeric
            // string throws. Null is treated as None, and any number other than All or Some gets
            // the none icon.
            switch (value == null ? ConfirmationTaskUsers.None : (ConfirmationTaskUsers)System.Convert.ToInt32(value))
            {
                case ConfirmationTaskUsers.All:
                    return ImageSource.FromFile("confirmation_all.png");
                case ConfirmationTaskUsers.Some:
                    return ImageSource.FromFile("confirmation_some.png");
                default:
                    return ImageSource.FromFile("confirmation_none.png");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
