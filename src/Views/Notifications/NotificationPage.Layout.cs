/*
 * Builds the notification page's view tree in code: a title bar with a search icon, a
 * pull-to-refresh list bound to the view model, and a hidden activity indicator and two hidden
 * popups that share one grid cell, drawn over the list in the order they are added.
 */
using FFImageLoading.Transformations;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels;
using Plugin.Toast;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    public partial class NotificationPage : Base.BaseContentPage
    {
        ContentView MainContent;
        SearchBar SearchBar;
        Button btnHistoryNotify;
        Button btnCreateNotify;
        ListView ListNotify;
        StackLayout activityIndicatorLayout;
        ActivityIndicator activityIndicator;
        ContentView popupSendNotify;
        Label lblWayToSend;
        StackLayout slyWayToSend;
        CheckBox byApp;
        CheckBox byBoth;
        CheckBox groups;
        CheckBox toAll;
        CollectionView groupCollectionView;
        ContentView popupNotificationSendSuccessful;
        Label lblMessageSentNotification;

        #region DISEÑO DE LA PÁGINA
        /// <summary>
        /// Every field control is created first, so later steps can configure them in any order.
        /// </summary>
        void InitializeComponent()
        {
            MainContent = new ContentView();
            SearchBar = new SearchBar();
            btnHistoryNotify = new Button();
            btnCreateNotify = new Button();
            ListNotify = new ListView();
            activityIndicatorLayout = new StackLayout();
            activityIndicator = new ActivityIndicator();
            popupSendNotify = new ContentView();
            lblWayToSend = new Label();
            slyWayToSend = new StackLayout();
            byApp = new CheckBox();
            byBoth = new CheckBox();
            groups = new CheckBox();
            toAll = new CheckBox();
            groupCollectionView = new CollectionView();
            popupNotificationSendSuccessful = new ContentView();
            lblMessageSentNotification = new Label();

            BindingContext = new NotificationListViewModel();

            // Barra de título
            var titleGrid = new Grid();
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var lblTitle = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = GetResource<double>("fontTitle"),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Text = Translate("lblManageNotifications"),
                TextColor = GetResource<Color>("p_DarkBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };
            titleGrid.Children.Add(lblTitle, 0, 0);

            var imgSearch = new Image
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = "search.png",
                WidthRequest = 20
            };
            var tapSearch = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapSearch.Tapped += OnSearch_Tapped;
            imgSearch.GestureRecognizers.Add(tapSearch);
            titleGrid.Children.Add(imgSearch, 1, 0);

            NavigationPage.SetTitleView(this, titleGrid);

            // Contenido principal
            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            MainContent.HorizontalOptions = LayoutOptions.FillAndExpand;
            MainContent.VerticalOptions = LayoutOptions.FillAndExpand;

            var mainStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 10),
                BackgroundColor = GetResource<Color>("p_Gray"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            SearchBar.HorizontalOptions = LayoutOptions.StartAndExpand;
            SearchBar.IsVisible = false;
            SearchBar.Placeholder = Translate("sbrPlaceHolder");
            SearchBar.SetBinding(SearchBar.SearchCommandProperty, "Commands[Search]");
            SearchBar.SetBinding(SearchBar.TextProperty, "Filter", BindingMode.TwoWay);
            mainStack.Children.Add(SearchBar);

            var buttonsStack = new StackLayout
            {
                Margin = new Thickness(20, 10, 20, 10),
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            btnHistoryNotify.BackgroundColor = GetResource<Color>("p_DarkBlue");
            btnHistoryNotify.Clicked += BtnHistoryNotify_Clicked;
            btnHistoryNotify.FontAttributes = FontAttributes.Bold;
            btnHistoryNotify.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
            btnHistoryNotify.HeightRequest = 25;
            btnHistoryNotify.HorizontalOptions = LayoutOptions.End;
            btnHistoryNotify.Text = Translate("btnHistory");
            btnHistoryNotify.TextColor = GetResource<Color>("p_LightGray");
            btnHistoryNotify.WidthRequest = 120;
            buttonsStack.Children.Add(btnHistoryNotify);

            btnCreateNotify.BackgroundColor = GetResource<Color>("p_DarkBlue");
            btnCreateNotify.Clicked += BtnCreateNotify_Clicked;
            btnCreateNotify.FontAttributes = FontAttributes.Bold;
            btnCreateNotify.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
            btnCreateNotify.HeightRequest = 25;
            btnCreateNotify.HorizontalOptions = LayoutOptions.End;
            btnCreateNotify.Text = Translate("btnCreateNofity");
            btnCreateNotify.TextColor = GetResource<Color>("p_LightGray");
            btnCreateNotify.WidthRequest = 120;
            buttonsStack.Children.Add(btnCreateNotify);

            mainStack.Children.Add(buttonsStack);

            ListNotify.Margin = new Thickness(5, 0, 5, 0);
            ListNotify.BackgroundColor = GetResource<Color>("p_Gray");
            ListNotify.HasUnevenRows = true;
            ListNotify.IsPullToRefreshEnabled = true;
            ListNotify.ItemSelected += ListNotify_ItemSelected;
            ListNotify.SetBinding(ListView.ItemsSourceProperty, "NotificationsToShow");
            ListNotify.SeparatorVisibility = SeparatorVisibility.None;
            ListNotify.ItemTemplate = CreateNotificationItemTemplate();
            mainStack.Children.Add(ListNotify);

            MainContent.Content = mainStack;
            mainGrid.Children.Add(MainContent, 0, 0);

            // Indicador de actividad
            AbsoluteLayout.SetLayoutBounds(activityIndicatorLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(activityIndicatorLayout, AbsoluteLayoutFlags.All);
            activityIndicatorLayout.BackgroundColor = Color.Transparent;
            activityIndicatorLayout.IsVisible = false;

            activityIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            activityIndicator.IsRunning = false;
            activityIndicator.Opacity = 1;
            activityIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
            activityIndicator.Color = GetResource<Color>("p_DarkBlue");
            activityIndicatorLayout.Children.Add(activityIndicator);

            mainGrid.Children.Add(activityIndicatorLayout);

            // Popup para enviar notificación
            popupSendNotify.Padding = new Thickness(10);
            AbsoluteLayout.SetLayoutBounds(popupSendNotify, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popupSendNotify, AbsoluteLayoutFlags.All);
            popupSendNotify.BackgroundColor = Color.FromRgba(128, 128, 128, 192);
            popupSendNotify.IsVisible = false;

            var sendStack = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var sendGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White
            };
            sendGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });
            sendGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sendGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            sendGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var sendHeader = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("p_Yellow")
            };
            sendHeader.Children.Add(new Image { HeightRequest = 100, Source = "assistance.png", WidthRequest = 100 });
            sendGrid.Children.Add(sendHeader, 0, 0);

            var sendOptions = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };

            sendOptions.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("lblSendNotify")
            });

            lblWayToSend.Margin = new Thickness(5, 0, 5, 0);
            lblWayToSend.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            lblWayToSend.HorizontalOptions = LayoutOptions.Center;
            lblWayToSend.HorizontalTextAlignment = TextAlignment.Center;
            lblWayToSend.MaxLines = 3;
            lblWayToSend.Text = Translate("lblWayToSendNotify");
            sendOptions.Children.Add(lblWayToSend);

            slyWayToSend.HorizontalOptions = LayoutOptions.Center;
            slyWayToSend.Orientation = StackOrientation.Horizontal;

            byApp.CheckedChanged += byApp_CheckedChanged;
            byApp.IsChecked = true;
            slyWayToSend.Children.Add(byApp);

            slyWayToSend.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = Translate("lblOnlyByApp"),
                TextColor = GetResource<Color>("p_DarkBlue")
            });

            byBoth.CheckedChanged += byBoth_CheckedChanged;
            byBoth.IsChecked = false;
            slyWayToSend.Children.Add(byBoth);

            slyWayToSend.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = Translate("lblBoth"),
                TextColor = GetResource<Color>("p_DarkBlue")
            });

            sendOptions.Children.Add(slyWayToSend);

            sendOptions.Children.Add(new Label
            {
                Margin = new Thickness(5, 0, 5, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLines = 3,
                Text = Translate("lblSendToNotify")
            });

            var sendToStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            groups.CheckedChanged += groups_CheckedChanged;
            groups.IsChecked = true;
            sendToStack.Children.Add(groups);

            sendToStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = Translate("lblGroup"),
                TextColor = GetResource<Color>("p_DarkBlue")
            });

            toAll.CheckedChanged += toAll_CheckedChanged;
            toAll.IsChecked = false;
            sendToStack.Children.Add(toAll);

            sendToStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = Translate("lblAll"),
                TextColor = GetResource<Color>("p_DarkBlue")
            });

            sendOptions.Children.Add(sendToStack);
            sendGrid.Children.Add(sendOptions, 0, 1);

            groupCollectionView.Margin = new Thickness(10, 0, 10, 0);
            groupCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "GroupsUsers");
            groupCollectionView.Scrolled += GroupCollectionView_OnScrolled;
            groupCollectionView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 5 };
            groupCollectionView.ItemTemplate = CreateGroupTemplate();
            sendGrid.Children.Add(groupCollectionView, 0, 2);

            var sendButtonsGrid = new Grid { Margin = new Thickness(5, 0, 5, 0) };
            sendButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            sendButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            sendButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var btnSend = new Button
            {
                BackgroundColor = GetResource<Color>("p_DarkBlue"),
                HeightRequest = 40,
                Text = Translate("btnSend"),
                TextColor = Color.White
            };
            btnSend.Clicked += OnSendCreate_Clicked;
            sendButtonsGrid.Children.Add(btnSend, 0, 0);

            var btnCancel = new Button
            {
                BackgroundColor = GetResource<Color>("p_DarkBlue"),
                HeightRequest = 40,
                Text = Translate("btnCancelActivate"),
                TextColor = Color.White
            };
            btnCancel.Clicked += OnCancel_Clicked;
            sendButtonsGrid.Children.Add(btnCancel, 1, 0);

            sendGrid.Children.Add(sendButtonsGrid, 0, 3);

            sendStack.Children.Add(sendGrid);
            popupSendNotify.Content = sendStack;
            mainGrid.Children.Add(popupSendNotify);

            // Popup de notificación enviada
            popupNotificationSendSuccessful.Padding = new Thickness(10, 0);
            AbsoluteLayout.SetLayoutBounds(popupNotificationSendSuccessful, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popupNotificationSendSuccessful, AbsoluteLayoutFlags.All);
            popupNotificationSendSuccessful.BackgroundColor = Color.FromRgba(128, 128, 128, 192);
            popupNotificationSendSuccessful.IsVisible = false;

            var successStack = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var successGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White
            };
            successGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });
            successGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            successGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var successHeader = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("p_Yellow")
            };
            successHeader.Children.Add(new Image { HeightRequest = 100, Source = "assistance.png", WidthRequest = 100 });
            successGrid.Children.Add(successHeader, 0, 0);

            var successMessage = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };

            lblMessageSentNotification.FontAttributes = FontAttributes.Bold;
            lblMessageSentNotification.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            lblMessageSentNotification.HorizontalOptions = LayoutOptions.Center;
            lblMessageSentNotification.HorizontalTextAlignment = TextAlignment.Center;
            successMessage.Children.Add(lblMessageSentNotification);

            successGrid.Children.Add(successMessage, 0, 1);

            var closeGrid = new Grid();
            closeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var btnClose = new Button
            {
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = GetResource<Color>("p_DarkBlue"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("btnClose"),
                TextColor = Color.White,
                WidthRequest = 120
            };
            btnClose.Clicked += OnClose_Clicked;
            closeGrid.Children.Add(btnClose, 0, 0);

            successGrid.Children.Add(closeGrid, 0, 2);

            successStack.Children.Add(successGrid);
            popupNotificationSendSuccessful.Content = successStack;
            mainGrid.Children.Add(popupNotificationSendSuccessful);

            Content = mainGrid;
        }

        static string Translate(string key)
        {
            // Passing null gives the extension no service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        static T GetResource<T>(string key)
        {
            // The cast throws if the value under the key is not a T.
            return (T)Application.Current.Resources[key];
        }
        #endregion
    }
}
