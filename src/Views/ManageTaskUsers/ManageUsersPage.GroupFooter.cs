/*
 * Builds an expandable group view holding a 15-unit-high dark blue strip, inset 20 on each side,
 * with only its bottom corners rounded.
 */
using XFExpandableListView.Cells;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage : Views.Base.BaseContentPage
    {
        /// <summary>
        /// Creates new views on each call, and the colour lookup throws if p_DarkBlue is missing
        /// from the application resources.
        /// </summary>
        private object LoadDataTemplate()
        {
            var groupView = new ExpandableGroupView();
            //pancakeView
            var pancakeView = new PancakeView
            {
                Margin = new Thickness(20, 0, 20, 15),
                BackgroundColor = (Color)Application.Current.Resources["p_DarkBlue"],
                CornerRadius = new CornerRadius(0, 0, 15, 15),
                HeightRequest = 15
            };
            groupView.Content = pancakeView;
            return groupView;
        }
    }
}
