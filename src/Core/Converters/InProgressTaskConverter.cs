/*
 * Compares an int status with the in-progress task state. Only an int passes the type test, so
 * null or a boxed enum gives false.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True for a task in progress.
    /// </summary>
    public class InProgressTaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int state && state == (int)PlanTaskStatus.InProgress;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
