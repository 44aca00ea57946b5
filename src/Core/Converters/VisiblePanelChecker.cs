using System;
using System.Globalization;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// The caret of an expandable panel: up while it is open, down while it is closed.
    /// </summary>
    public class VisiblePanelChecker : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool visible && visible ? "arrow_up.png" : "arrow_down.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
