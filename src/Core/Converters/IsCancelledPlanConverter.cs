/*
 * Compares an int plan status with PlanStatus.Cancelled, not with the task status enum. Null and
 * non-int values give false.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True for a cancelled plan (PlanStatus).
    /// </summary>
    public class IsCancelledPlanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int state && state == (int)PlanStatus.Cancelled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
