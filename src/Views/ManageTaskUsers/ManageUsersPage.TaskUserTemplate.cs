/*
 * Builds the row template for the manage-users list: each row shows a cached profile photo, a
 * name-and-phone column and an active switch, all bound by property name to whatever item the row
 * is given.
 */
using FFImageLoading.Forms;
using MvvmHelpers;
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage : Base.BaseContentPage
    {
        private static DataTemplate CreateTaskUserTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // set of controls.
            return new DataTemplate(() =>
            {
                var imgProfilePic = new CachedImage();
                imgProfilePic.SetBinding(CachedImage.SourceProperty, nameof(UserAssignedBaseViewModel.ProfilePhotoUrl));

                var lblUserName = new Label();
                lblUserName.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Name));

                var lblUserPhone = new Label();
                lblUserPhone.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Phone));

                var swActive = new Switch();
                // Switch.IsToggled binds two-way by default, so toggling a row writes back to that
                // item's Active property.
                swActive.SetBinding(Switch.IsToggledProperty, nameof(UserAssignedBaseViewModel.Active));

                var details = new StackLayout
                {
                    Children = { lblUserName, lblUserPhone }
                };

                // Children render left to right: photo, then the name and phone stacked
                // vertically, then the switch.
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { imgProfilePic, details, swActive }
                };

                return new ViewCell { View = layout };
            });
        }
    }
}
