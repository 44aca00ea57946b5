/*
 * Shows a list of notifications and lets the user refresh it, open the create, edit and history
 * pages, and send a chosen notification through a popup. LoadNotifications fetches notifications,
 * groups and users together and merges groups and users into one name-sorted list of
 * CustomGroupViewModel rows. SendNotify_Tapped resets the popup and stores the chosen
 * notification's Code. OnSendCreate_Clicked turns that Code and the row selections into a send
 * request and shows a result popup, which OnClose_Clicked resets. Paired checkbox handlers keep
 * each pair of options opposite to each other.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : BaseContentPage
    {
        /// <summary>
        /// Read from the application's current main page on every access; all navigation handlers
        /// push onto its Detail navigation stack.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        private NotificationListViewModel _notificationList;
        /// <summary>
        /// Serves as the page's BindingContext; the setter raises a change only when a different
        /// instance is assigned.
        /// </summary>
        public NotificationListViewModel notificationList
        {
            get { return _notificationList; }
            set
            {
                if (Equals(_notificationList, value))
                {
                    return;
                }
                _notificationList = value;
                OnPropertyChanged("notificationList");
            }
        }
        /// <summary>
        /// While false, which is whenever the "to all" option is checked, GroupSelected_Tapped
        /// ignores taps so rows cannot be toggled.
        /// </summary>
        private bool _toGroupNotification = true;
        private bool ToGroupNotification
        {
            get { return _toGroupNotification; }
            set
            {
                if (_toGroupNotification == value)
                {
                    return;
                }
                _toGroupNotification = value;
                OnPropertyChanged("ToGroupNotification");
            }
        }

        private string _code;
        /// <summary>
        /// Holds the notification picked in SendNotify_Tapped until OnSendCreate_Clicked sends it;
        /// values are compared ordinally.
        /// </summary>
        private string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }
                _code = value;
                OnPropertyChanged("Code");
            }
        }

        private NotifyServices notifyServices;
        private ClientServices clientServices;
        /// <summary>
        /// Set once the group list has been scrolled and never cleared, so from then on every
        /// opening of the send popup scrolls back to the first row.
        /// </summary>
        private bool scrolled;

        public NotificationPage()
        {
            InitializeComponent();
            ForceRefreshOnAppearing = true;
            notifyServices = new NotifyServices();
            clientServices = new ClientServices();
            BindingContext = notificationList = new NotificationListViewModel();
            ListNotify.RefreshCommand = new Command(async () =>
            {
                // The list's own pull spinner is hidden at once; progress is shown by the page
                // indicator that LoadNotifications toggles.
                ListNotify.IsRefreshing = false;
                await LoadNotifications();
            });
        }

        protected override async Task DoInitialize()
        {
            await LoadNotifications();
        }

        private async Task LoadNotifications()
        {
            ShowIndicator(true);
            Task<List<NotificationViewModel>> notifyTask = notifyServices.GetNotificationsAsync();
            Task<List<Group>> groupTask = clientServices.GetGroupsByClient();
            Task<List<UserAssignedBaseViewModel>> userTask = clientServices.GetUsersByClientAsync(true);
            // The three requests run concurrently; an exception from any of them surfaces here,
            // before any list is updated.
            await Task.WhenAll(notifyTask, groupTask, userTask);

            // Both properties receive the same list instance.
            notificationList.Notifications = notifyTask.Result;
            notificationList.NotificationsToShow = notifyTask.Result;
            var groups = groupTask.Result;
            var users = userTask.Result;
            // Groups keep their Id with IdUser 0, and users get Id 0 with their IdUser;
            // OnSendCreate_Clicked uses this to split the rows again. For example, group 5 named
            // "B" becomes {Id 5, IdUser 0}, user 9 named "A" becomes {Id 0, IdUser 9}, and after
            // sorting "A" comes first.
            var finalList = groups.Select(g => new CustomGroupViewModel { Id = g.Id, GroupName = g.Name, IdUser = 0, IsSelected = false, }).ToList();
            var usersList = users.Select(c => new CustomGroupViewModel { Id = 0, IdUser = c.Id, GroupName = c.Name, IsSelected = false, }).ToList();
            finalList.AddRange(usersList);
            notificationList.GroupsUsers = finalList.OrderBy(g => g.GroupName).ToList();
            ShowIndicator(false);
        }

        private void OnSearch_Tapped(object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        private async void BtnCreateNotify_Clicked(object sender, EventArgs e)
        {
            await RootPage.Detail.Navigation.PushAsync(new NotificationCreatePage(Navigation), true);
        }

        private void ListNotify_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection means tapping the same row again raises ItemSelected again.
            ListNotify.SelectedItem = null;
        }

        private async void EditNotify_Tapped(object sender, EventArgs e)
        {
            // The sender must be the tapped StackLayout whose BindingContext is a
            // NotificationViewModel; otherwise the cast throws.
            var stackLayout = (StackLayout)sender;
            var notification = (NotificationViewModel)stackLayout.BindingContext;
            await RootPage.Detail.Navigation.PushAsync(new NotificationEditPage(notification.Code), true);
        }

        private void OnCancel_Clicked(object sender, EventArgs e)
        {
            popupSendNotify.IsVisible = false;
        }

        private void GroupSelected_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (ToGroupNotification)
                {
                    // The tap parameter is the row's view model; a failed cast is swallowed, so
                    // the tap then does nothing.
                    var group = (CustomGroupViewModel)((TappedEventArgs)e).Parameter;
                    group.IsSelected = !group.IsSelected;
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoveSelectedGroups()
        {
            try
            {
                // Only IsSelected on each element changes, so the lazy Where can still be
                // enumerated; a null GroupsUsers before the first load is swallowed by the catch.
                foreach (var g in notificationList.GroupsUsers.Where(x => x.IsSelected))
                {
                    g.IsSelected = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void BtnHistoryNotify_Clicked(object sender, EventArgs e)
        {
            // Closes the master menu before pushing the history page.
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new NotificationHistoryPage());
        }

        private void SendNotify_Tapped(object sender, EventArgs e)
        {
            var frame = (Frame)sender;
            var notification = (NotificationViewModel)frame.BindingContext;
            // Notifications with a response hide the send-method choice, so the App default set
            // below is used.
            lblWayToSend.IsVisible = !notification.HasResponse;
            slyWayToSend.IsVisible = !notification.HasResponse;
            Code = notification.Code;

            // Resets to "selected groups" sent by app; these assignments also fire the
            // CheckedChanged handlers, which leave the pairs consistent.
            toAll.IsChecked = false;
            groups.IsChecked = true;
            byApp.IsChecked = true;
            byBoth.IsChecked = false;
            if (scrolled)
            {
                // Scrolls to item 0; -1 means no group index.
                groupCollectionView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);
            }
            RemoveSelectedGroups();
            popupSendNotify.IsVisible = true;
        }

        private async void OnSendCreate_Clicked(object sender, EventArgs e)
        {
            popupSendNotify.IsVisible = false;
            ShowIndicator(true);
            // Replaces the instance from the constructor, which later loads then use too.
            notifyServices = new NotifyServices();
            SendMethod sendMethod = SendMethod.App;
            if (byBoth.IsChecked)
            {
                sendMethod = SendMethod.Both;
            }

            List<int> groups, users;
            SendTo sendTo;
            // "To all" sends every group and user id with SendTo.Both; otherwise only selected
            // rows are sent with SendTo.Users. For example, selected group 5 and user 9 give
            // groups [5] and users [9].
            if (toAll.IsChecked)
            {
                sendTo = SendTo.Both;
                groups = notificationList.GroupsUsers.Where(g => g.Id > 0).Select(g => g.Id).ToList();
                users = notificationList.GroupsUsers.Where(g => g.IdUser > 0).Select(g => g.IdUser).ToList();
            }
            else
            {
                sendTo = SendTo.Users;
                groups = notificationList.GroupsUsers.Where(g => g.Id > 0).Where(g => g.IsSelected).Select(g => g.Id).ToList();
                users = notificationList.GroupsUsers.Where(g => g.IdUser > 0).Where(g => g.IsSelected).Select(g => g.IdUser).ToList();
            }

            var sent = await notifyServices.SendNotificationAsync(Code, sendTo, sendMethod, users, groups);
            popupSendNotify.IsVisible = false;
            if (sent)
            {
                lblMessageSentNotification.Text = AppResources.MessageNotificationSentOk;
            }
            else
            {
                // A service error message stored in Settings takes precedence over the generic
                // text.
                lblMessageSentNotification.Text = Settings.HasErrorService ? Settings.MessageErrorservice : AppResources.MessageGenericError;
            }

            ShowIndicator(false);
            popupNotificationSendSuccessful.IsVisible = true;
        }

        private void OnClose_Clicked(object sender, EventArgs e)
        {
            // Clears the stored service error so a later failure does not show an old message.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            lblMessageSentNotification.Text = AppResources.MessageGenericError;
            popupNotificationSendSuccessful.IsVisible = false;
        }

        private void byApp_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The partner box is disabled while set from code. Its own handler then assigns this
            // box its current value, which raises no further change, so the handlers stop. For
            // example, checking byApp sets byBoth to false, and byBoth's handler sets byApp to
            // true, which it already is.
            byBoth.IsEnabled = false;
            byBoth.IsChecked = !byApp.IsChecked;
            byBoth.IsEnabled = true;
        }

        private void byBoth_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            byApp.IsEnabled = false;
            byApp.IsChecked = !byBoth.IsChecked;
            byApp.IsEnabled = true;
        }

        private void groups_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            toAll.IsEnabled = false;
            // Row tapping is allowed only while the groups option is checked.
            ToGroupNotification = groups.IsChecked;
            toAll.IsChecked = !groups.IsChecked;
            toAll.IsEnabled = true;
        }

        private void toAll_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            groups.IsEnabled = false;
            ToGroupNotification = !toAll.IsChecked;
            groups.IsChecked = !toAll.IsChecked;

            // Switching to "all" clears individual selections so they do not reappear later.
            if (toAll.IsChecked)
            {
                RemoveSelectedGroups();
            }

            groups.IsEnabled = true;
        }

        private void ShowIndicator(bool show)
        {
            // Marshals onto the UI thread so the method can be called from any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsRunning = show;
                activityIndicatorLayout.IsVisible = show;
            });
        }

        private void GroupCollectionView_OnScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            scrolled = true;
        }
    }
}
