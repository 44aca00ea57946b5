/*
 * Builds the page that lists the users assigned to a task, and the row layout for each of those
 * users. The constructor hides the toolbar from viewers. CreateUserGroupTemplate returns a
 * template whose rows bind to UserAssignedBaseViewModel properties, and it takes its colors and
 * converter through FindResource. Tapping the assign button opens the users list only for admins;
 * everyone else sees an alert.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using XFExpandableListView.Cells;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zenvevan.ViewModels;
using zenvevan.Views.Base;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageUsersPage : BaseContentPage
    {
        #region Attributes

        #endregion

        #region Constructors

        /// <summary>
        /// The toolbar is shown only when the current role ranks above Viewer, so this depends on
        /// the numeric order of the UserLevel values.
        /// </summary>
        public ManageUsersPage()
        {
            // Init compoenents
            InitializeComponent();

            // Disable items for viewers
            toolbarItems.IsVisible = vm_Base.CurrentUserRole > UserLevel.Viewer;
        }

        #endregion

        #region Templates

        // Row showing an assigned user's photo, name, phone and status
        DataTemplate CreateUserGroupTemplate()
        {
            // The factory lambda runs once for each row the list creates, so every row gets its
            // own grid, image and labels. The name-based bindings resolve against that row's
            // binding context, which is expected to be a UserAssignedBaseViewModel.
            return new DataTemplate(() =>
            {
                var groupView = new ExpandableGroupView();

                // A 20 margin plus 80 left padding indents the row. The single fixed row of height
                // 50 fits the 40-unit photo, and the auto column shrinks to the photo while the
                // star column gives the details the remaining width.
                var grid = new Grid
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Padding = new Thickness(80, 5, 0, 5),
                    BackgroundColor = (Color)FindResource("p_DarkBlue"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 50 }
                    }
                };

                // Profile photo
                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                photo.SetBinding(CachedImage.SourceProperty, nameof(UserAssignedBaseViewModel.ProfilePhotoUrl));
                // The loaded image is cropped to a circle before it is displayed.
                photo.Transformations.Add(new CircleTransformation());
                Grid.SetRow(photo, 0);
                Grid.SetColumn(photo, 0);
                grid.Children.Add(photo);

                // User details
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
                    TextColor = (Color)FindResource("p_LightGray"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Name));
                details.Children.Add(nameLabel);

                var phoneLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindResource("p_LightGray"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                phoneLabel.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Phone));
                details.Children.Add(phoneLabel);

                var statusLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)FindResource("p_LightGray"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Active is turned into the status text by UserStatusConverter, which is looked up
                // once each time a row is built.
                statusLabel.SetBinding(
                    Label.TextProperty,
                    nameof(UserAssignedBaseViewModel.Active),
                    converter: (IValueConverter)FindResource("UserStatusConverter"));
                details.Children.Add(statusLabel);

                grid.Children.Add(details);

                groupView.Content = grid;
                return groupView;
            });
        }

        // Looks up a resource on the page first, then in the application
        object FindResource(string key)
        {
            // Page resources are checked first, so a page-level key overrides an app-wide key with
            // the same name. TryGetValue lets a missing page key fall through without throwing.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // The indexer is used here, so there is no null fallback when the key is missing from
            // the application resources too.
            return Application.Current.Resources[key];
        }

        #endregion

        #region Tap Methods

        /// <summary>
        /// Permission here is read from the stored "UserLevel" preference rather than from
        /// vm_Base.CurrentUserRole, which the constructor uses. If nothing is stored, the default 0
        /// is cast to UserLevel. Only Admin pushes UsersListPage, and any other level gets the
        /// alert.
        /// </summary>
        async void AssignUser_Clicked(System.Object sender, System.EventArgs e)
        {
            // Check if the current user has the right permissions
            if ((UserLevel)Preferences.Get("UserLevel", default(int)) == UserLevel.Admin)
            {
                // Go to the users list page
                await Navigation.PushAsync(new UsersListPage());
            }
            else
            {
                // Alert the user that they do not have permission
                await DisplayAlert(
                    "Insufficient Permissions",
                    "Please contact the administrator if you would like to assign a user to this task.",
                    "OK");
            }
        }

        #endregion
    }
}
