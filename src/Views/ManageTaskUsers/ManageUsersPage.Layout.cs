/*
 * Builds the task user-management page in code. The title shows the bound TaskName and the menu
 * takes the top row. Four panels share row 1 of the main grid: assigned users, unassigned users,
 * assigned groups and unassigned groups. Each panel's IsVisible is bound to its own property, so
 * the view model decides which one shows. Busy, error and success overlays are added last, span
 * both rows and sit above the panels. Every template loader receives its template, its views, the
 * main grid and the page through parentValues and root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using zenvevan.Core.Services;
using zenvevan.ViewModels.ManageTaskUsers;
using zenvevan.Views.Base;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using XFExpandableListView.Cells;
using XFExpandableListView.Controls;
using Xamarin.Forms.MultiSelectListView;
using zenvevan.Core.Helpers;
using static XFExpandableListView.Controls.ExpandableCollectionView;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage : BaseContentPage
    {
        private ManageUsersPage ContentPage;
        private ActivityIndicator activityIndicator;
        private Label lblErrorMessage;

        /// <summary>
        /// Sets the fields and Content, so it must run before the page is used. Order of
        /// mainGrid.Children.Add matters: a later child in the same grid cell draws over an earlier
        /// one, so the overlays are added after the panels.
        /// </summary>
        private void InitializeComponent()
        {
            ContentPage = this;

            // Title view
            var titleGrid = new Grid();
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)GetStaticResource("fontTitle"),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                TextColor = (Color)GetStaticResource("p_DarkBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, "TaskName");
            titleGrid.Children.Add(titleLabel);
            NavigationPage.SetTitleView(this, titleGrid);

            // Main layout
            var mainGrid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var menu = new ManageTaskUsersMenu();
            Grid.SetRow(menu, 0);
            menu.SetBinding(ManageTaskUsersMenu.PlanStatusProperty, "PlanStatus", BindingMode.TwoWay);
            menu.SetBinding(ManageTaskUsersMenu.SelectedMenuProperty, "SelectedMenu", BindingMode.TwoWay);
            mainGrid.Children.Add(menu);

            // Assigned users
            var assignedUsersGrid = CreateUsersGrid("AssignedUserIsVisible");
            var assignedUsersHeader = new ManageTaskUsersHeader { Margin = new Thickness(10, 5) };
            Grid.SetRow(assignedUsersHeader, 0);
            assignedUsersGrid.Children.Add(assignedUsersHeader);

            var assignedUsersList = CreateUsersList("IsRefreshingAssignedUser", "UserAssigned");
            var assignedUserLoader = new AssignedUserTemplate();
            var assignedUserTemplate = new DataTemplate(assignedUserLoader.LoadDataTemplate);
            assignedUserLoader.parentValues = new object[] { assignedUserTemplate, assignedUsersList, assignedUsersGrid, mainGrid, this };
            assignedUserLoader.root = this;
            assignedUsersList.ItemTemplate = assignedUserTemplate;
            assignedUsersList.Behaviors.Add(CreateSelectedItemBehavior());
            assignedUsersGrid.Children.Add(assignedUsersList);

            var removeUsersButton = CreateUsersButton("RemoveUsersCommand", "btnRemoveUsers");
            assignedUsersGrid.Children.Add(removeUsersButton);
            mainGrid.Children.Add(assignedUsersGrid);

            // Unassigned users
            var unassignedUsersGrid = CreateUsersGrid("UnassignedUserIsVisible");
            var unassignedUsersHeader = new ManageTaskUsersHeader { Margin = new Thickness(10, 5) };
            Grid.SetRow(unassignedUsersHeader, 0);
            unassignedUsersGrid.Children.Add(unassignedUsersHeader);

            var unassignedUsersList = CreateUsersList("IsRefreshingUnassignedUser", "UserUnassigned");
            var unassignedUserLoader = new UnassignedUserTemplate();
            var unassignedUserTemplate = new DataTemplate(unassignedUserLoader.LoadDataTemplate);
            unassignedUserLoader.parentValues = new object[] { unassignedUserTemplate, unassignedUsersList, unassignedUsersGrid, mainGrid, this };
            unassignedUserLoader.root = this;
            unassignedUsersList.ItemTemplate = unassignedUserTemplate;
            unassignedUsersList.Behaviors.Add(CreateSelectedItemBehavior());
            unassignedUsersGrid.Children.Add(unassignedUsersList);

            var addUsersButton = CreateUsersButton("AddUsersCommand", "btnAddUsers");
            unassignedUsersGrid.Children.Add(addUsersButton);
            mainGrid.Children.Add(unassignedUsersGrid);

            // Assigned groups
            var groupsGrid = CreateGroupsGrid("GroupsIsVisible");
            var groupsRefreshView = CreateGroupsRefreshView("IsRefreshingAssignedGroups");
            var groupsView = CreateGroupsView("Groups");

            var groupItemLoader = new GroupItemTemplate();
            var groupItemTemplate = new DataTemplate(groupItemLoader.LoadDataTemplate);
            groupItemLoader.parentValues = new object[] { groupItemTemplate, groupsView, groupsRefreshView, groupsGrid, mainGrid, this };
            groupItemLoader.root = this;
            groupsView.ItemTemplate = groupItemTemplate;

            var groupHeaderLoader = new GroupHeaderTemplate();
            var groupHeaderTemplate = new DataTemplate(groupHeaderLoader.LoadDataTemplate);
            groupHeaderLoader.parentValues = new object[] { groupHeaderTemplate, groupsView, groupsRefreshView, groupsGrid, mainGrid, this };
            groupHeaderLoader.root = this;
            groupsView.GroupHeaderTemplate = groupHeaderTemplate;

            var groupFooterLoader = new GroupFooterTemplate();
            var groupFooterTemplate = new DataTemplate(groupFooterLoader.LoadDataTemplate);
            groupFooterLoader.parentValues = new object[] { groupFooterTemplate, groupsView, groupsRefreshView, groupsGrid, mainGrid, this };
            groupFooterLoader.root = this;
            groupsView.GroupFooterTemplate = groupFooterTemplate;

            groupsRefreshView.Content = groupsView;
            groupsGrid.Children.Add(groupsRefreshView);
            mainGrid.Children.Add(groupsGrid);

            // Unassigned groups
            var unassignedGroupsGrid = CreateGroupsGrid("UnassignedGroupsIsVisible");
            var unassignedGroupsRefreshView = CreateGroupsRefreshView("IsRefreshingUnassignedGroups");
            var unassignedGroupsView = CreateGroupsView("UnassignedGroups");

            var unassignedGroupItemLoader = new UnassignedGroupItemTemplate();
            var unassignedGroupItemTemplate = new DataTemplate(unassignedGroupItemLoader.LoadDataTemplate);
            unassignedGroupItemLoader.parentValues = new object[] { unassignedGroupItemTemplate, unassignedGroupsView, unassignedGroupsRefreshView, unassignedGroupsGrid, mainGrid, this };
            unassignedGroupItemLoader.root = this;
            unassignedGroupsView.ItemTemplate = unassignedGroupItemTemplate;

            var unassignedGroupHeaderLoader = new UnassignedGroupHeaderTemplate();
            var unassignedGroupHeaderTemplate = new DataTemplate(unassignedGroupHeaderLoader.LoadDataTemplate);
            unassignedGroupHeaderLoader.parentValues = new object[] { unassignedGroupHeaderTemplate, unassignedGroupsView, unassignedGroupsRefreshView, unassignedGroupsGrid, mainGrid, this };
            unassignedGroupHeaderLoader.root = this;
            unassignedGroupsView.GroupHeaderTemplate = unassignedGroupHeaderTemplate;

            var unassignedGroupFooterLoader = new UnassignedGroupFooterTemplate();
            var unassignedGroupFooterTemplate = new DataTemplate(unassignedGroupFooterLoader.LoadDataTemplate);
            unassignedGroupFooterLoader.parentValues = new object[] { unassignedGroupFooterTemplate, unassignedGroupsView, unassignedGroupsRefreshView, unassignedGroupsGrid, mainGrid, this };
            unassignedGroupFooterLoader.root = this;
            unassignedGroupsView.GroupFooterTemplate = unassignedGroupFooterTemplate;

            unassignedGroupsRefreshView.Content = unassignedGroupsView;
            unassignedGroupsGrid.Children.Add(unassignedGroupsRefreshView);
            mainGrid.Children.Add(unassignedGroupsGrid);

            // Busy indicator
            var busyLayout = new StackLayout { BackgroundColor = Color.Transparent };
            PlaceOverlay(busyLayout);
            busyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = (Color)GetStaticResource("p_DarkBlue")
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyLayout.Children.Add(activityIndicator);
            mainGrid.Children.Add(busyLayout);

            // Error pop-up
            var errorView = new ContentView
            {
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.FromHex("#C0808080")
            };
            PlaceOverlay(errorView);
            errorView.SetBinding(VisualElement.IsVisibleProperty, "IsErrorVisible");

            var errorLayout = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var errorGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(110) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(50) }
                }
            };
            errorGrid.Children.Add(CreateImageLayout());

            var errorMessageLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(errorMessageLayout, 1);
            lblErrorMessage = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblErrorMessage.SetBinding(Label.TextProperty, "ErrMessage");
            errorMessageLayout.Children.Add(lblErrorMessage);
            errorGrid.Children.Add(errorMessageLayout);

            var errorButtonGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } }
            };
            Grid.SetRow(errorButtonGrid, 2);
            var errorCloseButton = new Button
            {
                BackgroundColor = (Color)GetStaticResource("p_DarkBlue"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("btnClose"),
                TextColor = Color.White,
                WidthRequest = 120
            };
            Grid.SetRow(errorCloseButton, 0);
            errorCloseButton.Clicked += OnErrorClose_Clicked;
            errorButtonGrid.Children.Add(errorCloseButton);
            errorGrid.Children.Add(errorButtonGrid);

            errorLayout.Children.Add(errorGrid);
            errorView.Content = errorLayout;
            mainGrid.Children.Add(errorView);

            // Success pop-up
            var successView = new ContentView
            {
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.FromHex("#C0808080")
            };
            PlaceOverlay(successView);
            successView.SetBinding(VisualElement.IsVisibleProperty, "IsSuccessVisible");

            var successLayout = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var successGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(110) },
                    new RowDefinition { Height = new GridLength(25) },
                    new RowDefinition { Height = new GridLength(50) }
                }
            };
            successGrid.Children.Add(CreateImageLayout());

            var successMessageLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(successMessageLayout, 1);
            var successMessageLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)GetStaticResource("fontSmall"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            successMessageLabel.SetBinding(Label.TextProperty, "SuccessMessage");
            successMessageLayout.Children.Add(successMessageLabel);
            successGrid.Children.Add(successMessageLayout);

            var successButtonLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(successButtonLayout, 2);
            var successCloseButton = new Button
            {
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = (Color)GetStaticResource("p_DarkBlue"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("btnClose"),
                TextColor = Color.White,
                WidthRequest = 120
            };
            Grid.SetRow(successCloseButton, 0);
            Grid.SetColumn(successCloseButton, 0);
            successCloseButton.Clicked += btnCloseModal_Clicked;
            successButtonLayout.Children.Add(successCloseButton);
            successGrid.Children.Add(successButtonLayout);

            successLayout.Children.Add(successGrid);
            successView.Content = successLayout;
            mainGrid.Children.Add(successView);

            // Names
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ContentPage", this);
            if (StyleId == null)
                StyleId = "ContentPage";
            nameScope.RegisterName("activityIndicator", activityIndicator);
            if (activityIndicator.StyleId == null)
                activityIndicator.StyleId = "activityIndicator";
            nameScope.RegisterName("lblErrorMessage", lblErrorMessage);
            if (lblErrorMessage.StyleId == null)
                lblErrorMessage.StyleId = "lblErrorMessage";

            Content = mainGrid;
        }

        /// <summary>
        /// Rows are header (auto), list (star) and button (auto). The grid is put in row 1 of the
        /// main grid, so both user panels overlap there.
        /// </summary>
        private Grid CreateUsersGrid(string isVisiblePath)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(grid, 1);
            grid.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return grid;
        }

        private ListView CreateUsersList(string isRefreshingPath, string itemsSourcePath)
        {
            var list = new ListView
            {
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(list, 1);
            // Turns on multi-selection from Xamarin.Forms.MultiSelectListView for this list.
            list.SetValue(MultiSelect.EnableProperty, true);
            list.SetBinding(ListView.IsRefreshingProperty, isRefreshingPath);
            list.SetBinding(ListView.ItemsSourceProperty, itemsSourcePath);
            // Both user lists share one RefreshCommand; only their IsRefreshing and ItemsSource
            // paths differ.
            list.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            return list;
        }

        private SelectedItemBehavior CreateSelectedItemBehavior()
        {
            var behavior = new SelectedItemBehavior();
            behavior.SetBinding(BindableObject.BindingContextProperty, "Id");
            behavior.SetBinding(SelectedItemBehavior.CommandProperty, "Id");
            return behavior;
        }

        private Button CreateUsersButton(string commandPath, string textKey)
        {
            // The 1000 width request is far wider than the row, so the button's width is limited
            // by the grid it sits in.
            var button = new Button
            {
                BackgroundColor = (Color)GetStaticResource("p_Gray"),
                BorderColor = (Color)GetStaticResource("p_Gray"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Translate(textKey),
                TextColor = Color.Black,
                WidthRequest = 1000
            };
            // Row 2 is the auto row below the list, so the button stays under the scrolling list.
            Grid.SetRow(button, 2);
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private Grid CreateGroupsGrid(string isVisiblePath)
        {
            // One star cell that fills the panel and holds only the refresh view.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
            };
            Grid.SetRow(grid, 1);
            grid.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return grid;
        }

        private RefreshView CreateGroupsRefreshView(string isRefreshingPath)
        {
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, isRefreshingPath);
            return refreshView;
        }

        private ExpandableCollectionView CreateGroupsView(string groupsPath)
        {
            var groupsView = new ExpandableCollectionView
            {
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
            };
            groupsView.SetBinding(ExpandableCollectionView.AllGroupsProperty, groupsPath);
            // The source is the page, so a header tap runs the page view model's ToggleCommand
            // rather than a command on the group item's own context.
            groupsView.SetBinding(ExpandableCollectionView.GroupHeaderCommandProperty, new Binding("BindingContext.ToggleCommand", source: this));
            return groupsView;
        }

        private StackLayout CreateImageLayout()
        {
            var imageLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)GetStaticResource("p_Yellow")
            };
            // Row 0 is the 110-high row of both pop-up grids; the 100-high image leaves 10 to
            // spare.
            Grid.SetRow(imageLayout, 0);
            imageLayout.Children.Add(new Image
            {
                HeightRequest = 100,
                Source = "assistance.png",
                WidthRequest = 100
            });
            return imageLayout;
        }

        private static void PlaceOverlay(View view)
        {
            // Row 0 with a span of 2 covers the menu row and the panel row. The layout bounds of
            // 0,0,1,1 with All flags mean full proportional width and height.
            Grid.SetRow(view, 0);
            Grid.SetRowSpan(view, 2);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
        }

        private object GetStaticResource(string key)
        {
            // Page resources are checked first, then application resources. If the key is in
            // neither, the indexer throws KeyNotFoundException. Callers also cast the result,
            // which fails if the stored type differs.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // The extension is called with a null service provider, and its result is cast to
            // string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }

}
