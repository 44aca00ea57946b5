/*
 * Builds the row template for a list of users. Each row shows a 48-by-48 photo, the bold name
 * above the phone number, and a switch that edits the user's Active flag. Forms fills each row's
 * controls from that row's item through bindings.
 */
using MvvmHelpers;
using zenvevan.Models;
using zenvevan.Views.Base;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using ffImg=FFImageLoading.Forms;
using ffTransformations=FFImageLoading.Transformations;
using Newtonsoft.Json.Linq;
using zenvevan.ViewModels;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage : BaseContentPage
    {
        private DataTemplate CreateUserItemTemplate()
        {
            // Forms calls this factory for each cell it creates, so every row gets its own
            // controls. The bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var photo = new ffImg.CachedImage
                {
                    WidthRequest = 48,
                    HeightRequest = 48,
                    Aspect = Aspect.AspectFill
                };
                // The binding paths are matched by property name at runtime against whatever item
                // is the cell's context, not only UserAssignedBaseViewModel.
                photo.SetBinding(ffImg.CachedImage.SourceProperty, nameof(UserAssignedBaseViewModel.ProfilePhotoUrl));

                var name = new Label
                {
                    FontAttributes = FontAttributes.Bold
                };
                name.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Name));

                var phone = new Label();
                phone.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Phone));

                var active = new Switch
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // TwoWay means toggling the switch writes back to the item's Active property,
                // rather than only displaying it.
                active.SetBinding(Switch.IsToggledProperty, nameof(UserAssignedBaseViewModel.Active), BindingMode.TwoWay);

                // FillAndExpand gives the text column the width left between the fixed photo and
                // the switch, which keeps the switch at the right edge.
                var texts = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { name, phone }
                };

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(10, 5),
                        Children = { photo, texts, active }
                    }
                };
            });
        }
    }
}
