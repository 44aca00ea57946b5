/*
 * Turns a plan's numeric state from a binding into a label read from AppResources, so the text
 * follows the culture the resources are set to.
 */
using System;
using System.Globalization;
using zenvevan.Models;
using zenvevan.Resources;
using Xamarin.Forms;

namespace zenvevan.Core.Converters
{
    /// <summary>
    /// A plan's state (PlanStatus) as a label in the user's language.
    /// </summary>
    public class StatusPlanChecker : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int is read as a PlanStatus. Null, a long or any other type becomes 0,
            // which then matches whichever case has that value, if any.
            switch (value is int state ? (PlanStatus)state : 0)
            {
                case PlanStatus.Active:
                    return AppResources.lblInProgress;
                case PlanStatus.Completed:
                    return AppResources.lblCompleted;
                case PlanStatus.Cancelled:
                    return AppResources.lblCancelledPlans;
                case PlanStatus.Inactive:
                    return AppResources.lblNoStarted;
                // An unmatched state shows an empty label rather than a raw number.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
