/*
 * Maps a task's numeric status from a binding to the colour of its status bar, with one hex
 * constant for each PlanTaskStatusColor case it names.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A task's state or status colour (PlanTaskStatusColor) as the colour of its status bar.
    /// </summary>
    public class StateTaskColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is cast to 0, and any other value goes through Convert.ToInt32, so an int, an
            // enum or a numeric string such as "3" all work. A value that Convert.ToInt32 cannot
            // handle throws here.
            switch (value == null ? 0 : (PlanTaskStatusColor)System.Convert.ToInt32(value))
            {
                case PlanTaskStatusColor.InProgress:
                    return Color.FromHex(ApiConstants.p_Yellow);
                case PlanTaskStatusColor.Completed:
                    return Color.FromHex(ApiConstants.p_Green);
                case PlanTaskStatusColor.Overdue:
                    return Color.FromHex(ApiConstants.p_Red);
                case PlanTaskStatusColor.RequireAssitence:
                    return Color.FromHex(ApiConstants.p_Orange);
                // Any number that none of the cases above names, null's 0 included if no case has
                // that value, lands on gray.
                default:
                    return Color.FromHex(ApiConstants.p_Gray);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
