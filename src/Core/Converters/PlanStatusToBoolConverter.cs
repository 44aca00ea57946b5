using System;
using System.Globalization;
using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True once a task has been activated, when its users' confirmations mean something.
    /// </summary>
    public class PlanStatusToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int state && state != (int)PlanTaskStatus.Inactive;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
