using System;
using System.Globalization;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The width given as parameter when the value is true, 0 when false.
    /// </summary>
    public class BoolToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? double.Parse((string)parameter, CultureInfo.InvariantCulture) : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
