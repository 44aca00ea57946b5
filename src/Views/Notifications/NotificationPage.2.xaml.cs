using FFImageLoading.Transformations;
using zenvevan.Core.Classes;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Services;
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : Base.BaseContentPage
    {
        /// <summary>
        /// These flags, not the check boxes, decide what OnSendCreate_Clicked sends, and the
        /// CheckedChanged handlers keep them in step.
        /// </summary>
        bool sendNotifToApps = true;
        bool sendNotifToGroups = false;
        bool sendNotifToAll = false;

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

        public NotificationPage()
        {
            // InitializeComponent assigns a new view model again, so the one set here is replaced.
            BindingContext = new NotificationListViewModel();
            InitializeComponent();
            
            // Clases de sólo lectura
            if (Helpers.Settings.AccountUser == "FI_TRABAJADOR" || Helpers.Settings.AccountUser == "EX_TRABAJADOR")
            {
                btnHistoryNotify.IsVisible = true;
                btnHistoryNotify.Text = Helpers.Settings.Lang.Trim() == "es" ? "HISTORIAL" : "HISTORY";

                btnCreateNotify.IsVisible = false;
            }
            // Clases de permiso para crear notificaciones
            else
            {
                btnHistoryNotify.IsVisible = true;
                btnHistoryNotify.Text = Helpers.Settings.Lang.Trim() == "es" ? "HISTORIAL" : "HISTORY";

                btnCreateNotify.IsVisible = true;
                btnCreateNotify.Text = Helpers.Settings.Lang.Trim() == "es" ? "CREAR" : "CREATE";
            }
        }

        #region DISEÑO DE LA PÁGINA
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
            ListNotify.ItemTemplate = new DataTemplate(LoadNotificationTemplate);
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
            groupCollectionView.ItemTemplate = new DataTemplate(LoadGroupUserTemplate);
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
            // The translation markup extension is run without a XAML service provider, so it can
            // be used from code-built controls.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        static T GetResource<T>(string key)
        {
            // A missing key or a resource of another type makes this throw rather than return a
            // default.
            return (T)Application.Current.Resources[key];
        }
        #endregion

        #region POPUP NOTIFICACIÓN ENVIADA DE FORMA EXITOSA
        void OnClose_Clicked(Object sender, EventArgs e)
        {
            popupNotificationSendSuccessful.IsVisible = false;
        }
        #endregion

        #region GROUP COLLECTION VIEW (SEND TO GROUP)
        void OnSelectUser_OnChanged(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            // Individual selections are tracked only while neither "all" nor group mode is active;
            // in those modes the list is left untouched.
            if (e.Value == true && sendNotifToAll == false && sendNotifToGroups == false && sender is Switch user)
            {
                // Both branches append the id the same way, so the outcome does not depend on
                // IsSelected.
                if ((user.BindingContext as GroupsUsersListModel).IsSelected)
                {
                    // Buscar nombre en la lista de usuarios o grupos seleccionados
                    if (!String.IsNullOrEmpty(Helpers.Settings.SelectedUsersForNotification.Trim()))
                    {
                        // Contains is a substring test on the whole joined string, so an id that
                        // appears inside an id already listed is not appended.
                        if (!Helpers.Settings.SelectedUsersForNotification.Contains((user.BindingContext as GroupsUsersListModel).idLogin))
                        {
                            string selectedUsers = Helpers.Settings.SelectedUsersForNotification + "|" + (user.BindingContext as GroupsUsersListModel).idLogin;
                            Helpers.Settings.SelectedUsersForNotification = selectedUsers;
                        }
                    }
                    else
                        Helpers.Settings.SelectedUsersForNotification = (user.BindingContext as GroupsUsersListModel).idLogin;
                }
                else
                {
                    // Buscar nombre en la lista de usuarios o grupos seleccionados
                    if (!String.IsNullOrEmpty(Helpers.Settings.SelectedUsersForNotification.Trim()))
                    {
                        if (!Helpers.Settings.SelectedUsersForNotification.Contains((user.BindingContext as GroupsUsersListModel).idLogin))
                        {
                            string selectedUsers = Helpers.Settings.SelectedUsersForNotification + "|" + (user.BindingContext as GroupsUsersListModel).idLogin;
                            Helpers.Settings.SelectedUsersForNotification = selectedUsers;
                        }
                    }
                    else
                        Helpers.Settings.SelectedUsersForNotification = (user.BindingContext as GroupsUsersListModel).idLogin;
                }
            }
            else if (e.Value == false && sendNotifToAll == false && sendNotifToGroups == false && sender is Switch user2)
            {
                // Remover nombre de la lista de usuarios o grupos seleccionados
                string selectedUsers = Helpers.Settings.SelectedUsersForNotification.Replace((user2.BindingContext as GroupsUsersListModel).idLogin, "");
                if (selectedUsers.StartsWith("|"))
                    selectedUsers = selectedUsers.Substring(1);
                // Replace removes every occurrence of the id, and the separators are then tidied.
                // For example, removing "b" from "a|b|c" gives "a||c", which becomes "a|c";
                // removing "a" gives "|b|c", which becomes "b|c". Removing the last id from "a|b"
                // leaves "a|".
                Helpers.Settings.SelectedUsersForNotification = selectedUsers.Replace("||", "|");
            }

            // The switch's current state is mirrored into AutomationId as the text "true" or
            // "false".
            if (e.Value == true)
                (sender as Switch).AutomationId = "true";
            else
                (sender as Switch).AutomationId = "false";
        }

        async void GroupCollectionView_OnScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Obtener último elemento renderizado
            var veh = GroupsUsers.Last() as GroupsUsersListModel;
            if (veh == null) return;
            // Obtener último índice de la lista
            var lastIndex = GroupsUsers.Last();
            // Variable que contendrá la lista de usuarios a mostrar en pantalla
            List<GroupsUsersListModel> listCollection = new List<GroupsUsersListModel>();

            foreach (var item in GroupsUsers)
            {
                if (item.Index == lastIndex.Index)
                {
                    // Obtiene un bloque de 15 datos debajo del que se está renderizando
                    listCollection = NotificationListViewModel.GroupsUsersList.Skip(int.Parse(item.Index) + 1).Take(15).ToList();

                    // An empty block means the end of the source list has been reached, so nothing
                    // is added.
                    if (listCollection != null && listCollection.Count > 0)
                    {
                        // Si se pudo obtener correctamente, se suma al array actual
                        foreach (var item2 in listCollection)
                            GroupsUsers.Add(item2);
                    }
                }
            }
        }

        /// <summary>
        /// The group box also decides the delivery channel: when it is checked, sendNotifToApps is
        /// false, so the notification is sent as "both".
        /// </summary>
        void groups_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (!e.Value)
            {
                sendNotifToGroups = false;
                sendNotifToApps = true;
            }
            else
            {
                sendNotifToGroups = true;
                sendNotifToApps = false;
            }
        }

        void byApp_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (!e.Value)
            {
                if (sendNotifToApps == true)
                {
                    // Unchecking "app only" while app mode is active forces "both" on, so one
                    // delivery option always stays selected.
                    byBoth.IsChecked = true;
                }
            }
            else
            {
                byBoth.IsChecked = false;
            }
        }

        void byBoth_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                // Each of these assignments raises its own CheckedChanged handler. Setting byApp
                // to true runs byApp_CheckedChanged, which unchecks byBoth again.
                toAll.IsChecked = true;
                groups.IsChecked = true;
                byApp.IsChecked = true;
            }
            else
            {
                byBoth.IsChecked = false;
            }
        }

        void toAll_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            if (!e.Value)
            {
                groups.IsChecked = false;
                sendNotifToAll = false;
                // Leaving "all" mode clears every selection, including any individual picks.
                Helpers.Settings.SelectedUsersForNotification = "";
            }
            else
            {
                groups.IsChecked = true;
                sendNotifToAll = true;

                // Each id is written with a trailing "|", so the list ends with a separator, for
                // example "u1|u2|". Ids are appended after whatever the setting already holds.
                foreach (var item in NotificationListViewModel.GroupsUsersList)
                    Helpers.Settings.SelectedUsersForNotification += item.idLogin.Trim() + "|";
            }
        }

        async void OnSendCreate_Clicked(object sender, EventArgs e)
        {
            // Title, reference and way to send must all be non-empty before anything is sent.
            if (!string.IsNullOrEmpty(titleNotification.Text) && !string.IsNullOrEmpty(referenceNotification.Text) && !string.IsNullOrEmpty(wayToSendNotification.Text))
            {
                // Continuar aunque el texto esté vacío
                string descriptionRequest = string.IsNullOrWhiteSpace(descriptionNotification.Text) ? "" : descriptionNotification.Text;

                VehicleService psd = new VehicleService();
                AddNotificationModel addNotificationModel = new AddNotificationModel();
                addNotificationModel.TitleNotification = titleNotification.Text;
                addNotificationModel.ReferenceNotification = referenceNotification.Text;
                addNotificationModel.DescriptionNotification = descriptionRequest;
                addNotificationModel.UserSend = Helpers.Settings.Guid;
                // Only the sendNotifToApps flag is read here, not the state of the check boxes.
                addNotificationModel.WayToSendNotification = sendNotifToApps ? "app" : "both";
                addNotificationModel.SendToUsersOrGroups = sendNotifToAll ? "all" : "selected";

                // In "all" mode the selection list is sent as an empty string, so the setting's
                // contents are ignored.
                string result = sendNotifToAll ? "" : Helpers.Settings.SelectedUsersForNotification;

                addNotificationModel.ListSelectedUsers = result;
                var psdAdd = await psd.CreateNotification(addNotificationModel);

                // Only this exact response text counts as success. Any other reply keeps the popup
                // open and leaves the fields filled in.
                if (psdAdd == "200;Successful create notification")
                {
                    popupSendNotify.IsVisible = false;
                    popupNotificationSendSuccessful.IsVisible = true;

                    // Limpiar campos de texto
                    titleNotification.Text = "";
                    referenceNotification.Text = "";
                    descriptionNotification.Text = "";
                }
            }
            else
            {
                // Los campos Título, Referencia y Modo de envío son obligatorios
                string requiredFields = Helpers.Settings.Lang.Trim() == "es" ? "Todos los campos son obligatorios," : "All fields are required";
                CrossToastPopUp.Current.ShowToastMessage(requiredFields, Plugin.Toast.Abstractions.ToastLength.Long);
            }
        }

        void OnCancel_Clicked(System.Object sender, System.EventArgs e)
        {
            popupSendNotify.IsVisible = false;
        }
        #endregion

        #region LIST VIEW (NOTIFICACIONES)
        async void ListNotify_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as PendingTasksNotificationModel;
            if (item != null)
            {
                // Notifications with WayToSend "1" are reported to the backend as read before
                // their details are shown.
                if (item.WayToSend == "1")
                {
                    VehicleService psd = new VehicleService();
                    PendingTasksNotificationModel pendingTasksNotificationModel = new PendingTasksNotificationModel();
                    pendingTasksNotificationModel.TitleNotify = item.TitleNotify;
                    pendingTasksNotificationModel.ReferenceNotify = item.ReferenceNotify;
                    pendingTasksNotificationModel.Uuid = Helpers.Settings.Guid;
                    var psdAdd = await psd.SendReadPendingTask(pendingTasksNotificationModel);
                }

                ((ListView)sender).SelectedItem = null;
                popupNotification.BindingContext = new NotificationListViewModel(item.IdTask, Helpers.Settings.Guid, "getNotificationData");
                // Setting the value to false and then true makes a visibility change fire even
                // when the popup was already showing.
                popupNotification.IsVisible = false;
                popupNotification.IsVisible = true;
            }
            else
                popupNotification.IsVisible = false;
        }

        async void BtnHistoryNotify_Clicked(System.Object sender, System.EventArgs e)
        {
            // Get all notifications of current user
            VehicleService service = new VehicleService();
            var listNotificationData = await service.GetListNotifications();
            if (listNotificationData != null)
            {
                List<PendingTasksNotificationModel> notificationList = new List<PendingTasksNotificationModel>();
                foreach (var item in listNotificationData)
                {
                    // When the account or the position is empty, the user is treated as read-only,
                    // so creation is hidden on every item.
                    if (String.IsNullOrEmpty(Helpers.Settings.AccountUser) || String.IsNullOrEmpty(Helpers.Settings.PartnerPosition))
                    {
                        notificationList.Add(new PendingTasksNotificationModel { IdTask = item.Id, WayToSend = item.ModeNotificationApp, TitleNotify = item.TitleNotification, ReferenceNotify = item.ReferenceNotification, DescriptionNotify = item.DescriptionNotification });

                        btnCreateNotify.IsVisible = false;
                        popupSendNotify.IsVisible = false;
                    }
                    else
                    {
                        notificationList.Add(new PendingTasksNotificationModel { IdTask = item.Id, WayToSend = item.ModeNotificationApp, TitleNotify = item.TitleNotification, ReferenceNotify = item.ReferenceNotification, DescriptionNotify = item.DescriptionNotification });
                    }
                }
                // This replaces the whole list that is shown, not only the new items.
                NotificationListViewModel.NotificationsToShow = notificationList;
            }
        }

        async void BtnCreateNotify_Clicked(Object sender, EventArgs e)
        {
            // Verificar si usuario tiene permiso para enviar notificaciones
            if (!String.IsNullOrEmpty(Helpers.Settings.AccountUser) && !String.IsNullOrEmpty(Helpers.Settings.PartnerPosition))
            {
                // Hiding and then showing the popup makes it refresh even if it was already open.
                popupSendNotify.IsVisible = false;
                popupSendNotify.IsVisible = true;
                // Each time the popup opens, it resets to app-only delivery to everyone, and the
                // "all" handler fills the selection list.
                byApp.IsChecked = true;
                toAll.IsChecked = true;
            }
        }
        #endregion
    }
}
