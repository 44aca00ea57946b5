/*
 * Builds the footer drawn under each user group in the expandable list: a short dark-blue strip
 * with rounded bottom corners that closes off the group. Its color comes from the page's resources
 * first, then from the app's resources.
 */
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels;
using zenvevan.ViewModels.ManageTaskUsers;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using XFExpandableListView.Cells;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage : BaseContentPage
    {
        /// <summary>
        /// The path is resolved against the binding context of whatever element receives this
        /// binding.
        /// </summary>
        private static Binding CreateGroupNameBinding()
        {
            return new Binding("GroupsUsers.NameGroup");
        }

        private static Binding CreateGroupVisibleBinding()
        {
            return new Binding("GroupsUsers.GroupVisible");
        }

        private DataTemplate CreateGroupBottomTemplate()
        {
            // The factory runs each time a group footer is created, so every group gets its own
            // view.
            return new DataTemplate(() =>
            {
                var bottom = new PancakeView
                {
                    Margin = new Thickness(20, 0, 20, 15),
                    BackgroundColor = GetResourceColor("p_DarkBlue"),
                    CornerRadius = new CornerRadius(0, 0, 15, 15),
                    HeightRequest = 15
                };

                return new ExpandableGroupView
                {
                    Content = bottom
                };
            });
        }

        private Color GetResourceColor(string key)
        {
            // If neither dictionary has the key, the application lookup throws, and the cast fails
            // if the value is not a Color.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Color)value;
            }

            return (Color)Application.Current.Resources[key];
        }
    }
}
