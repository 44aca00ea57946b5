using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The width of a plan's icon column: closed when the plan has no icon.
    /// </summary>
    public class PlanIconToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value as string;
            return string.IsNullOrEmpty(icon) || icon == ApiConstants.NoIcon ? new GridLength(0) : new GridLength(50);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
