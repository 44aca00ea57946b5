/*
 * Builds the notification inbox page in code rather than XAML. The page has a search panel that
 * can be toggled, a pull-to-refresh list of notifications, placeholders for the empty and busy
 * states, an error popup and an overlay that shows the selected notification. Each element binds
 * by property name: page elements to a NotificationInboxViewModel context and each card to a
 * NotificationHistoryViewModel.
 */
using zenvevan.Services;
using zenvevan.ViewModels;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationInboxPage : Views.Base.BaseContentPage
    {
        public NotificationInboxPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Row 0 holds the search panel and row 1 the list, with the empty label and the busy
        /// spinner stacked on top of it. The error popup and the notification overlay span both
        /// rows and are added last, so they draw above everything else. The overlay card binds its
        /// context to the selected item and reuses the list's card layout.
        /// </summary>
        private void InitializeComponent()
        {
            var searchToolbarItem = new ToolbarItem { Text = "Search" };
            searchToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(NotificationInboxViewModel.ToggleSearchCommand));
            ToolbarItems.Add(searchToolbarItem);

            var searchPanel = new StackLayout { Padding = new Thickness(10, 5) };
            searchPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationInboxViewModel.SearchIsVisible));

            var searchBar = new SearchBar { Placeholder = "Search notifications" };
            searchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(NotificationInboxViewModel.SearchCommand));
            searchBar.SetBinding(SearchBar.TextProperty, nameof(NotificationInboxViewModel.Filter));

            var searchDatePicker = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand };
            searchDatePicker.SetBinding(DatePicker.DateProperty, nameof(NotificationInboxViewModel.SearchDate));

            var loadByDateButton = new Button { Text = "Search by date" };
            loadByDateButton.SetBinding(Button.CommandProperty, nameof(NotificationInboxViewModel.LoadByDateCommand));

            searchPanel.Children.Add(searchBar);
            searchPanel.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { searchDatePicker, loadByDateButton }
            });

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(NotificationInboxViewModel.RefreshCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(NotificationInboxViewModel.IsRefreshing));
            refreshView.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationInboxViewModel.ShowData));

            NotificationsCollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() => CreateNotificationItem())
            };
            NotificationsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(NotificationInboxViewModel.NotificationsToShow));
            NotificationsCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(NotificationInboxViewModel.SelectedNotificationHistoryViewModel));
            NotificationsCollectionView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(NotificationInboxViewModel.NotificationSelectedCommand));
            refreshView.Content = NotificationsCollectionView;

            var noDataLabel = new Label
            {
                Text = "No notifications",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            noDataLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(NotificationInboxViewModel.ShowData)),
                Value = false,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });

            var busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(NotificationInboxViewModel.IsBusy));
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationInboxViewModel.IsBusy));

            PopupError = new CustomControls.PopupError();
            PopupError.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationInboxViewModel.HasError));
            PopupError.SetBinding(CustomControls.PopupError.ErrorMessageProperty, nameof(NotificationInboxViewModel.ErrMessage));

            var notificationOverlay = new ContentView
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                Padding = new Thickness(20),
                Content = CreateNotificationItem()
            };
            notificationOverlay.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationInboxViewModel.ShowAskForResponseOrShowNotification));
            notificationOverlay.Content.SetBinding(BindableObject.BindingContextProperty, nameof(NotificationInboxViewModel.SelectedNotificationHistoryViewModel));

            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            contentGrid.Children.Add(searchPanel, 0, 0);
            contentGrid.Children.Add(refreshView, 0, 1);
            contentGrid.Children.Add(noDataLabel, 0, 1);
            contentGrid.Children.Add(busyIndicator, 0, 1);
            contentGrid.Children.Add(PopupError, 0, 0);
            Grid.SetRowSpan(PopupError, 2);
            contentGrid.Children.Add(notificationOverlay, 0, 0);
            Grid.SetRowSpan(notificationOverlay, 2);

            Content = contentGrid;
        }

        /// <summary>
        /// Returns a new card on every call, once per list item through the DataTemplate and once
        /// for the overlay, so no view is shared between two parents.
        /// </summary>
        private static View CreateNotificationItem()
        {
            var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
            titleLabel.SetBinding(Label.TextProperty, nameof(NotificationHistoryViewModel.Title));

            var imageFrame = new Frame
            {
                Padding = 0,
                CornerRadius = 5,
                HasShadow = false,
                IsClippedToBounds = true
            };
            // The image frame, the image and the separator all follow HasImage, so a card without
            // an image shrinks to its title, message and response row.
            imageFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationHistoryViewModel.HasImage));

            var notificationImage = new Image { Aspect = Aspect.AspectFill, HeightRequest = 150 };
            notificationImage.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationHistoryViewModel.HasImage));
            notificationImage.SetBinding(Image.SourceProperty, nameof(NotificationHistoryViewModel.ImageUrl));
            imageFrame.Content = notificationImage;

            var imageSeparator = new BoxView { HeightRequest = 1, Color = Color.LightGray };
            imageSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationHistoryViewModel.HasImage));

            var messageLabel = new Label();
            messageLabel.SetBinding(Label.TextProperty, nameof(NotificationHistoryViewModel.Message));

            var responseIndicator = new BoxView
            {
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = 5,
                Color = Color.Orange,
                VerticalOptions = LayoutOptions.Center
            };
            responseIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationHistoryViewModel.AskForResponse));

            var responseLabel = new Label { Text = "Response requested", FontSize = 12 };
            responseLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(NotificationHistoryViewModel.AskForResponse));

            return new Frame
            {
                Margin = new Thickness(10, 5),
                Padding = new Thickness(10),
                HasShadow = true,
                Content = new StackLayout
                {
                    Children =
                    {
                        titleLabel,
                        imageFrame,
                        imageSeparator,
                        messageLabel,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { responseIndicator, responseLabel }
                        }
                    }
                }
            };
        }
    }
}
