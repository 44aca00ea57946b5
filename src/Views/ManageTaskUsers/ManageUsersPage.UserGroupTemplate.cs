/*
 * Builds the data template for each group row of the expandable users list: an ExpandableGroupView
 * wrapping a one-row grid, with a circular cached profile photo on the left and a stack of name,
 * phone and status labels on the right. Every visible value is bound to a
 * UserAssignedBaseViewModel property. Colors and the status converter come from
 * FindStaticResource, which checks the page's own resources before the application's.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.ViewModels.ManageTaskUsers;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.Xaml;
using XFExpandableListView.Cells;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage : BaseContentPage
    {
        private DataTemplate CreateUserGroupTemplate()
        {
            // The factory lambda runs for every group view the list creates, so each group gets
            // its own controls, and their bindings resolve against that view's binding context.
            return new DataTemplate(() =>
            {
                var groupView = new ExpandableGroupView();

                // The single row is fixed at 50 units, so the 40x40 photo fits inside it. The Auto
                // column sizes itself to the photo and the Star column gives the rest of the width
                // to the details.
                var grid = new Grid
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Padding = new Thickness(80, 5, 0, 5),
                    BackgroundColor = (Color)FindStaticResource("p_DarkBlue"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(50) }
                    }
                };

                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                photo.SetBinding(CachedImage.SourceProperty, nameof(UserAssignedBaseViewModel.ProfilePhotoUrl));
                // The image is cropped to a circle after it loads. This happens on top of
                // AspectFit sizing within the 40x40 box.
                photo.Transformations.Add(new CircleTransformation());
                Grid.SetRow(photo, 0);
                Grid.SetColumn(photo, 0);
                grid.Children.Add(photo);

                var details = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(details, 0);
                Grid.SetColumn(details, 1);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindStaticResource("p_LightGray"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Name));
                details.Children.Add(nameLabel);

                var phoneLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindStaticResource("p_LightGray"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                phoneLabel.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Phone));
                details.Children.Add(phoneLabel);

                var statusLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindStaticResource("p_LightGray"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The label shows Active as converted by the UserStatusConverter resource, not the
                // raw boolean. The cast throws if that resource is not an IValueConverter.
                statusLabel.SetBinding(Label.TextProperty,
                    new Binding(nameof(UserAssignedBaseViewModel.Active),
                        converter: (IValueConverter)FindStaticResource("UserStatusConverter")));
                details.Children.Add(statusLabel);

                grid.Children.Add(details);

                groupView.Content = grid;
                return groupView;
            });
        }

        /// <summary>
        /// Looks in the page's dictionary first and otherwise falls back to the application
        /// dictionary. That indexer throws if the key is missing there too, and the callers'
        /// (Color) casts throw if the stored value is not a Color.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
