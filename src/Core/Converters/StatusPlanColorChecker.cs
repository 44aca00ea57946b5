/*
 * Turns a plan's numeric state from a binding into its colour, using the same hex constants as the
 * task status converter.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using zenvevan.Models.Constants;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A plan's state (PlanStatus) as its colour.
    /// </summary>
    public class StatusPlanColorChecker : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int is read as a state. Null or any other type becomes 0 and goes
            // through the same cases.
            switch (value is int state ? (PlanStatus)state : 0)
            {
                case PlanStatus.Active:
                    return Color.FromHex(ApiConstants.p_Yellow);
                case PlanStatus.Completed:
                    return Color.FromHex(ApiConstants.p_Green);
                case PlanStatus.Cancelled:
                    return Color.FromHex(ApiConstants.p_Red);
                // States not named above, Inactive among them, share the gray of an unmatched
                // value.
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
