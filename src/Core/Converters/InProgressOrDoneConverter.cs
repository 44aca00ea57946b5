/*
 * Gives true when an int status equals either the in-progress or the completed task state. Every
 * other number gives false, as does any non-int value, null included.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// True for a task in progress or completed.
    /// </summary>
    public class InProgressOrDoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int state && (state == (int)PlanTaskStatus.InProgress || state == (int)PlanTaskStatus.Completed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
