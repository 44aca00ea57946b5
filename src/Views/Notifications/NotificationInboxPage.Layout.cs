/*
 * Builds the inbox page in code: title bar with search toggle, search bar, date picker and
 * refreshable list, with busy, error and selected-notification overlays stacked in one grid cell,
 * all bound by property name.
 */
using Xamarin.Forms;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System;
using System.Linq;
using MvvmHelpers.Commands;
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Core.Behaviors;
using zenvevan.Views.CustomControls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace zenvevan.Views.Notifications
{
    public partial class NotificationInboxPage : BaseContentPage
    {
        private CollectionView NotificationsCollectionView;
        private PopupError PopupError;

        private void InitializeComponent()
        {
            BackgroundColor = Resource<Color>("p_Gray");

            // Title bar
            var pageTitleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Resource<double>("fontTitle"),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Text = Translate("lblNotifications"),
                TextColor = Resource<Color>("p_DarkBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };

            var searchImage = new Image
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = "search.png",
                WidthRequest = 20
            };
            var searchTap = new TapGestureRecognizer();
            searchTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleSearchCommand");
            searchImage.GestureRecognizers.Add(searchTap);

            var titleGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 40 }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            titleGrid.Children.Add(pageTitleLabel, 0, 0);
            titleGrid.Children.Add(searchImage, 1, 0);
            NavigationPage.SetTitleView(this, titleGrid);

            // Notification list
            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var listGrid = new Grid
            {
                BackgroundColor = Resource<Color>("p_Gray"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var searchBar = new SearchBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Translate("sbrPlaceHolder")
            };
            searchBar.SetBinding(VisualElement.IsVisibleProperty, "SearchIsVisible");
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            searchBar.SetBinding(SearchBar.TextProperty, "Filter", BindingMode.TwoWay);
            listGrid.Children.Add(searchBar, 0, 0);

            var datePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                MinimumWidthRequest = 120,
                TextColor = Color.Black,
                Margin = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(20, 5, 20, 0)
                    : Device.RuntimePlatform == Device.Android
                        ? new Thickness(20, 0, 20, 0)
                        : new Thickness()
            };
            datePicker.SetBinding(DatePicker.DateProperty, "SearchDate");
            var loadByDateBehavior = new EventToCommandBehavior();
            loadByDateBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "LoadByDateCommand");
            loadByDateBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            datePicker.Behaviors.Add(loadByDateBehavior);
            listGrid.Children.Add(datePicker, 0, 1);

            NotificationsCollectionView = new CollectionView
            {
                BackgroundColor = Resource<Color>("p_Gray"),
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                SelectionMode = SelectionMode.Single,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10 }
            };
            NotificationsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "NotificationsToShow");
            NotificationsCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedNotificationHistoryViewModel", BindingMode.TwoWay);
            NotificationsCollectionView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "NotificationSelectedCommand");
            NotificationsCollectionView.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("SelectedItem", source: NotificationsCollectionView));

            var refreshView = new RefreshView
            {
                Margin = new Thickness(20, 10, 20, 10),
                RefreshColor = Resource<Color>("p_DarkBlue")
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(VisualElement.IsVisibleProperty, "ShowData");

            var itemTemplateLoader = new NotificationItemTemplate { root = this };
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, NotificationsCollectionView, refreshView, listGrid, rootGrid, this };
            NotificationsCollectionView.ItemTemplate = itemTemplate;

            refreshView.Content = NotificationsCollectionView;
            listGrid.Children.Add(refreshView, 0, 2);

            var noRecordsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = Translate("lblNoRecords"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            noRecordsLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowData", converter: Resource<IValueConverter>("NegativeNullableConverter"));
            listGrid.Children.Add(noRecordsLabel, 0, 2);

            rootGrid.Children.Add(listGrid, 0, 0);

            // Busy indicator
            var busyLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(busyLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busyLayout, AbsoluteLayoutFlags.All);
            busyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Resource<Color>("p_DarkBlue")
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyLayout.Children.Add(busyIndicator);
            rootGrid.Children.Add(busyLayout, 0, 0);

            // Error popup
            PopupError = new PopupError();
            PopupError.SetBinding(VisualElement.IsVisibleProperty, "HasError", BindingMode.TwoWay);
            PopupError.SetBinding(PopupError.TextProperty, "ErrMessage");
            rootGrid.Children.Add(PopupError, 0, 0);

            // Selected notification overlay
            var responseOverlay = new ContentView
            {
                Padding = new Thickness(10, 10),
                BackgroundColor = Color.FromRgba(128, 128, 128, 192)
            };
            AbsoluteLayout.SetLayoutBounds(responseOverlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(responseOverlay, AbsoluteLayoutFlags.All);
            responseOverlay.SetBinding(VisualElement.IsVisibleProperty, "ShowAskForResponseOrShowNotification");

            var responseLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            responseLayout.SetBinding(BindableObject.BindingContextProperty, "SelectedNotificationHistoryViewModel");

            var responseGrid = new Grid
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var notificationTitleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Resource<double>("fontSmall"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            notificationTitleLabel.SetBinding(Label.TextProperty, "Title");
            responseGrid.Children.Add(notificationTitleLabel, 0, 2, 0, 1);

            var messageLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var notificationImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            notificationImage.SetBinding(View.MarginProperty, new Binding("HasImage", converter: Resource<IValueConverter>("BoolToThicknessConverter"), converterParameter: "0,0,5,0"));
            notificationImage.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
            notificationImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
            notificationImage.SetBinding(VisualElement.WidthRequestProperty, new Binding("HasImage", converter: Resource<IValueConverter>("BoolToWidthConverter"), converterParameter: "30"));
            notificationImage.Transformations.Add(new CircleTransformation());
            messageLayout.Children.Add(notificationImage);

            var messageLabel = new Label
            {
                FontSize = Resource<double>("fontSmall"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap
            };
            messageLabel.SetBinding(Label.TextProperty, "Message");
            messageLayout.Children.Add(messageLabel);

            var messageScroll = new ScrollView
            {
                Content = messageLayout
            };
            responseGrid.Children.Add(messageScroll, 0, 2, 1, 2);

            var responseLabel = new Label
            {
                FontSize = Resource<double>("fontSmall"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("lblResponse")
            };
            responseLabel.SetBinding(VisualElement.IsVisibleProperty, "AskForResponse");
            responseGrid.Children.Add(responseLabel, 0, 2, 2, 3);

            var yesLayout = new StackLayout
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            yesLayout.SetBinding(VisualElement.IsVisibleProperty, "AskForResponse");
            var yesRadio = new RadioButton
            {
                GroupName = "Response",
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center
            };
            yesRadio.SetBinding(RadioButton.IsCheckedProperty, ViewModelBinding("ResponseYes", BindingMode.TwoWay));
            yesLayout.Children.Add(yesRadio);
            yesLayout.Children.Add(new Label
            {
                FontSize = Resource<double>("fontSmall"),
                HeightRequest = 40,
                Text = Translate("notificationAnswerYes"),
                VerticalTextAlignment = TextAlignment.Center
            });
            responseGrid.Children.Add(yesLayout, 0, 3);

            var noLayout = new StackLayout
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            noLayout.SetBinding(VisualElement.IsVisibleProperty, "AskForResponse");
            var noRadio = new RadioButton
            {
                GroupName = "Response",
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center
            };
            noRadio.SetBinding(RadioButton.IsCheckedProperty, ViewModelBinding("ResponseNo", BindingMode.TwoWay));
            noLayout.Children.Add(noRadio);
            noLayout.Children.Add(new Label
            {
                FontSize = Resource<double>("fontSmall"),
                HeightRequest = 40,
                Text = Translate("notificationAnswerNo"),
                VerticalTextAlignment = TextAlignment.Center
            });
            responseGrid.Children.Add(noLayout, 1, 3);

            var sendButton = new Button
            {
                HeightRequest = 40,
                Text = Translate("btnSend"),
                TextColor = Color.White
            };
            sendButton.SetBinding(Button.CommandProperty, ViewModelBinding("SendResponseCommand"));
            sendButton.SetBinding(VisualElement.IsVisibleProperty, "AskForResponse");
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState
            {
                Name = "Normal",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource<Color>("p_DarkBlue") } }
            });
            commonStates.States.Add(new VisualState
            {
                Name = "Disabled",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Resource<Color>("p_Gray") } }
            });
            VisualStateManager.GetVisualStateGroups(sendButton).Add(commonStates);
            responseGrid.Children.Add(sendButton, 0, 4);

            var cancelButton = new Button
            {
                BackgroundColor = Resource<Color>("p_DarkBlue"),
                HeightRequest = 40,
                Text = Translate("btnCancelActivate"),
                TextColor = Color.White
            };
            cancelButton.SetBinding(Button.CommandProperty, ViewModelBinding("CancelResponseCommand"));
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "AskForResponse");
            responseGrid.Children.Add(cancelButton, 1, 4);

            var closeButton = new Button
            {
                BackgroundColor = Resource<Color>("p_DarkBlue"),
                HeightRequest = 40,
                Text = Translate("btnCloseNotification"),
                TextColor = Color.White
            };
            closeButton.SetBinding(Button.CommandProperty, ViewModelBinding("CancelResponseCommand"));
            closeButton.SetBinding(VisualElement.IsVisibleProperty, "AskForResponse", converter: Resource<IValueConverter>("NegativeConverter"));
            responseGrid.Children.Add(closeButton, 0, 2, 4, 5);

            responseLayout.Children.Add(responseGrid);
            responseOverlay.Content = responseLayout;
            rootGrid.Children.Add(responseOverlay, 0, 0);

            Content = rootGrid;
        }

        private static T Resource<T>(string key) => (T)Application.Current.Resources[key];

        /// <summary>
        /// Responses bind to the nearest ancestor whose context is NotificationInboxViewModel,
        /// because the overlay's own context is the selected notification.
        /// </summary>
        private static Binding ViewModelBinding(string path, BindingMode mode = BindingMode.Default) =>
            new Binding(path, mode, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationInboxViewModel)));
    }
}
