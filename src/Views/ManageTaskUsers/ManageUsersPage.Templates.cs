/*
 * Builds in code the rows, group headers and footers of the manage-users lists. Each nested
 * template keeps the page in root and is asked for content through LoadDataTemplate. The user,
 * header and group-row templates build a new view tree on each call, so no two rows share
 * controls. The assigned and unassigned user rows differ only in the caption key and check image
 * passed to CreateSelectableUserCell. The header is built inline and reaches the page's view model
 * through root, while its labels bind to the header's own binding context.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.PancakeView;
using XFExpandableListView.Cells;

namespace zenvevan.Views.ManageTaskUsers
{
    /// <summary>
    /// The template classes that InitializeComponent in ManageUsersPage.Layout.cs uses. Their
    /// content comes from the sibling fragments: the user rows from the SelectableCell of
    /// ManageUsersPage.xaml (remove) and ManageUsersPage.AddUsersList.xaml (add), the group header from
    /// ManageUsersPage.ExpandableGroups.xaml, the unassigned group header from UnassignedGroupHeaderView, the group rows from
    /// CreateUserGroupTemplate and the footers from LoadDataTemplate.
    /// </summary>
    public partial class ManageUsersPage
    {
        private sealed class AssignedUserTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// The page whose helpers, resources and binding context the template uses.
            /// LoadDataTemplate dereferences it, so it must be set before the first call or that
            /// call throws NullReferenceException.
            /// </summary>
            internal ManageUsersPage root;

            /// <summary>
            /// Assigned users are rows to remove, so the caption key is lblRemove and a selected
            /// row shows the remove icon as its check mark.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateSelectableUserCell("lblRemove", "user_remove.png");
        }

        private sealed class UnassignedUserTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            /// <summary>
            /// Unassigned users get the add caption and icon. Apart from these two arguments, the
            /// row is the same as AssignedUserTemplate's.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateSelectableUserCell("lblAdd", "user_add.png");
        }

        private sealed class GroupItemTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            /// <summary>
            /// CreateContent instantiates the DataTemplate again on each call, so every group row
            /// gets its own view. UnassignedGroupItemTemplate builds exactly the same content.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateUserGroupTemplate().CreateContent();
        }

        private sealed class UnassignedGroupItemTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            internal object LoadDataTemplate() => root.CreateUserGroupTemplate().CreateContent();
        }

        private sealed class GroupHeaderTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            internal object LoadDataTemplate()
            {
                // The resource is unboxed with a direct cast, so p_DarkBlue has to be a Color or
                // building the header throws.
                var headerGrid = new Grid
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    BackgroundColor = (Color)root.GetStaticResource("p_DarkBlue"),
                    RowSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // There is one fixed 40-unit row and three columns: the remove caption sized to
                // its text, the group name taking the remaining width, and 50 units for the expand
                // caret.
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var removeLabel = new Label
                {
                    Text = Translate("lblRemove"),
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                var removeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The binding's source is root, so the path climbs to the page's BindingContext.
                // The tap therefore runs the page view model's RemoveGroupCommand instead of
                // looking for the command on the header's own binding context.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveGroupCommand", source: root));
                // "." passes the header's whole binding context, the object whose GroupsUsers the
                // name and caret read, as the command parameter.
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                removeLabel.GestureRecognizers.Add(removeTap);
                Grid.SetColumn(removeLabel, 0);
                headerGrid.Children.Add(removeLabel);

                // Tail truncation keeps a long group name on one line inside the star column, so
                // it cannot push the caret out of the header.
                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)root.GetStaticResource("p_Yellow"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "GroupsUsers.NameGroup");
                Grid.SetColumn(nameLabel, 1);
                headerGrid.Children.Add(nameLabel);

                var caret = new Image
                {
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };
                // The converter turns GroupVisible into the caret's image source, so the caret
                // changes with the group's visibility whenever that property raises a change
                // notification.
                caret.SetBinding(Image.SourceProperty, new Binding("GroupsUsers.GroupVisible", converter: (IValueConverter)root.GetStaticResource("VisiblePanelChecker")));
                Grid.SetColumn(caret, 2);
                headerGrid.Children.Add(caret);

                // Adds 10 units of the same dark blue above the 40-unit header row.
                var outerGrid = new Grid
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    BackgroundColor = (Color)root.GetStaticResource("p_DarkBlue")
                };
                outerGrid.Children.Add(headerGrid);

                // Only the top corners are rounded. The card's 20-unit side margins plus the
                // header grid's 10-unit margins put the header text 30 units in from each edge.
                return new ExpandableGroupView
                {
                    Content = new PancakeView
                    {
                        Margin = new Thickness(20, 0, 20, 0),
                        CornerRadius = new CornerRadius(15, 15, 0, 0),
                        Content = outerGrid
                    }
                };
            }
        }

        private sealed class UnassignedGroupHeaderTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            /// <summary>
            /// Hands the work to UnassignedGroupHeaderView and passes on parentValues. Root is not
            /// read, so this header builds even when root is unset.
            /// </summary>
            internal object LoadDataTemplate() => new UnassignedGroupHeaderView { parentValues = parentValues }.LoadDataTemplate();
        }

        private sealed class GroupFooterTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            /// <summary>
            /// Both footers return whatever the page's own LoadDataTemplate builds, so assigned and
            /// unassigned groups share one footer layout.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        private sealed class UnassignedGroupFooterTemplate
        {
            internal object[] parentValues;
            internal ManageUsersPage root;

            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        /// <summary>
        /// One user row of a multi-select list: photo and name, phone, active state and the
        /// action caption, with the check image shown for a selected row.
        /// </summary>
        private SelectableCell CreateSelectableUserCell(string actionKey, string checkImage)
        {
            var grid = new Grid { HorizontalOptions = LayoutOptions.CenterAndExpand };
            // Row 0 holds the data and row 1 the one-unit separator. Both rows are Auto, so the
            // row is only as tall as its content.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // With widths 2*, *, *, *, photo and name take 40 percent of the row, and phone,
            // status and action take 20 percent each.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var photo = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            // These bindings resolve against each row's item, so ProfilePhotoUrl, Name, Phone and
            // Active must match the property names of UserAssignedBaseViewModel.
            photo.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
            // Crops the 40-unit profile photo to a circle.
            photo.Transformations.Add(new CircleTransformation());
            var name = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            name.SetBinding(Label.TextProperty, "Name");
            var photoAndName = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children = { photo, name }
            };
            grid.Children.Add(photoAndName, 0, 0);

            var phone = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            phone.SetBinding(Label.TextProperty, "Phone");
            grid.Children.Add(phone, 1, 0);

            var status = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20
            };
            // UserStatusToImageConverter maps the Active bool to the status icon's image source.
            status.SetBinding(CachedImage.SourceProperty, new Binding("Active", converter: (IValueConverter)GetStaticResource("UserStatusToImageConverter")));
            grid.Children.Add(status, 2, 0);

            // The caption is translated once when the cell is built and is not bound, so it keeps
            // its text while the row exists.
            var action = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                Text = Translate(actionKey),
                TextColor = Color.DarkRed,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(action, 3, 0);

            var border = new BoxView
            {
                BackgroundColor = (Color)GetStaticResource("p_DarkBlue"),
                HeightRequest = 1
            };
            Grid.SetColumnSpan(border, 4);
            grid.Children.Add(border, 0, 1);

            // The check view is a fixed image named by checkImage, so every selected row of one
            // list shows the same icon.
            return new SelectableCell
            {
                CheckView = new Image
                {
                    HeightRequest = 30,
                    Source = checkImage,
                    WidthRequest = 30
                },
                DataView = new StackLayout
                {
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { grid }
                }
            };
        }
    }
}
