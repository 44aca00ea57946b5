/*
 * Shows a plan's icon only when the value is a non-empty string other than the NoIcon marker from
 * ApiConstants. Null, an empty string and a non-string value all give false.
 */
using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True when a plan has an icon to show.
    /// </summary>
    public class PlanIconToBoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value as string;
            return !string.IsNullOrEmpty(icon) && icon != ApiConstants.NoIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
