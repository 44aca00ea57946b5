/*
 * True only when an int status equals PlanTaskStatus.Active. Every other state gives false, as do
 * null and non-int values.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True for an active task nobody has started.
    /// </summary>
    public class NonStartedTaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int state && state == (int)PlanTaskStatus.Active;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
