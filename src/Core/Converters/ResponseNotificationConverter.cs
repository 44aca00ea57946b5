/*
 * Turns a bool answer into the localised yes or no text from AppResources. Null, as an unanswered
 * bool? boxes, or any non-bool value gives an empty string, so nothing is shown.
 */
using System;
using System.Globalization;
using zenvevan.Resources;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A notification's yes/no answer in the user's language; empty while unanswered.
    /// </summary>
    public class ResponseNotificationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool response))
                return string.Empty;
            return response ? AppResources.pkrYesNoOptionYes : AppResources.pkrYesNoOptionNo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
