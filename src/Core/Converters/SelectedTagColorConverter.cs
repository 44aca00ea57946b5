/*
 * Turns a bound selection flag into the background colour of a tag chip for a XAML binding.
 */
using System;
using System.Globalization;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The background of a tag chip: highlighted while it is selected.
    /// </summary>
    public class SelectedTagColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true picks the yellow hex. False, null or any value that is not a bool
            // falls to gray.
            return Color.FromHex(value is bool selected && selected ? ApiConstants.p_Yellow : ApiConstants.p_Gray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
