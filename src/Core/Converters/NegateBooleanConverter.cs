/*
 * Null and any non-bool value count as false before negation, so they convert to true. Only a
 * boxed true gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The opposite of a bool.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
