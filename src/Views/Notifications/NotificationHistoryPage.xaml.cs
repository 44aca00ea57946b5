/*
 * Code-behind for a page listing sent notifications, with date-range filtering, a group list and
 * navigation to create or view notifications. LoadNotifications fetches the notifications and
 * client groups into the bound NotificationListViewModel and also keeps the unfiltered list in
 * allNotifications. The date pickers' handlers call NotificationRangeDate, which rebuilds
 * NotificationsToShow from that list. LoadNotifications seeds the remembered start and end dates,
 * and each date handler compares the picker against its remembered date before filtering again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Xamarin.Essentials;
using Plugin.Settings.Abstractions;
using System.Threading.Tasks;
using zenvevan.Views.CustomControls;
using Rg.Plugins.Popup.Services;
using zenvevan.Core.Extensions;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHistoryPage : BaseContentPage
    {
        NotificationListViewModel notificationListViewModel;
        NotifyServices notifyServices;
        ClientServices clientServices;
        /// <summary>
        /// Unfiltered source for date filtering; NotificationRangeDate reads it and replaces it
        /// with a fresh clone each time both dates are set.
        /// </summary>
        List<NotificationViewModel> allNotifications = new List<NotificationViewModel>();
        
        #region Properties

        /// <summary>
        /// Assumes the application's main page is a MainPage; otherwise this is null and the
        /// navigation handlers that use it would throw.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        public NotificationListViewModel NotificationList
        {
            get => notificationListViewModel;
            set
            {
                // Skipping equal values avoids raising PropertyChanged when the same view model is
                // assigned again.
                if (Equals(notificationListViewModel, value)) return;
                notificationListViewModel = value;
                OnPropertyChanged();
            }
        }

        int notificationId;
        int IdNotification
        {
            get => notificationId;
            set
            {
                if (notificationId == value)
                    return;
                notificationId = value;
                OnPropertyChanged();
            }
        }

        string code;
        string Code
        {
            get => code;
            set
            {
                if (System.String.Equals(code, value, System.StringComparison.Ordinal))
                return;
                code = value;
                OnPropertyChanged();
            }
        
        }
        
        /// <summary>
        /// Last start date the page acted on, compared with the picker in StartDate_DateSelected to
        /// tell a real change from a repeated event.
        /// </summary>
        DateTime? selectedStartDate;
        DateTime? startSelectedDate
        {
            get => selectedStartDate;
            set
            {
                if (Equals(selectedStartDate, value)) return;
                selectedStartDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Last end date the page acted on, the counterpart of selectedStartDate for the end
        /// picker.
        /// </summary>
        DateTime? selectedEndDate;
        DateTime? endSelectedDate
        {
            get => selectedEndDate;
            set
            {
                if (Equals(selectedEndDate, value)) return;
                selectedEndDate = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public NotificationHistoryPage()
        {
            InitializeComponent();
            
            ForceRefreshOnAppearing = true;
            notifyServices = new NotifyServices();
            clientServices = new ClientServices();

            // The same view model is both the binding context and the NotificationList property,
            // so the XAML bindings and this code share one object.
            BindingContext = NotificationList = new NotificationListViewModel();

            //forcing to reload notification list when refresh
            ListNotify.RefreshCommand = new Command(async () =>
            {
                await LoadNotifications();
                // The pull-to-refresh spinner is cleared only after the reload returns, including
                // when LoadNotifications catches an error.
                ListNotify.IsRefreshing = false;
            });
        }

        protected override async Task DoInitialize()
        {
            // The activity indicator covers the first load; later pull-to-refresh reloads use the
            // list's own refresh spinner instead.
            activityIndicator.IsRunning = true;
            await LoadNotifications();
            activityIndicator.IsRunning = false;
        }
        private async Task LoadNotifications()
        {
            try
            {
                NotificationList.Notifications = await this.notifyServices.GetSentNotificationsAsync();
                if (NotificationList.Notifications.Count > 0)
                {
                    // The pickers span the data: for notifications sent on the 3rd, 10th and 7th,
                    // start becomes the 3rd and end the 10th.
                    startDate.Date = NotificationList.Notifications.OrderBy(n => n.SendDate).First().SendDate.Value;
                    endDate.Date = NotificationList.Notifications.OrderByDescending(n => n.SendDate).First().SendDate.Value;
                    
                    // Recording the picker dates here makes the DateSelected handlers treat these
                    // same dates as unchanged.
                    startSelectedDate = startDate.Date;
                    endSelectedDate = endDate.Date;

                    NotificationList.ShowData = true;
                }
                else
                {
                    NotificationList.ShowData = false;
                }
                // The shown list, the full list and allNotifications all start as the same list
                // instance.
                NotificationList.NotificationsToShow = NotificationList.Notifications;                
                allNotifications = NotificationList.Notifications;

                //Get List of Groups
                var clientGroups = await this.clientServices.GetGroupsByClient();
                // Every group starts unselected and sorted by name.
                NotificationList.Groups = clientGroups.Select(x => new CustomGroupViewModel()
                {
                    GroupName = x.Name,
                    Id = x.Id,
                    IsSelected = false
                }).OrderBy(x => x.GroupName).ToList();
            }
            catch (TaskCanceledException ex)
            {
                // A cancelled request still leaves the list area shown rather than the empty
                // state, with no alert.
                NotificationList.ShowData = true;
            }
            catch (Exception ex)
            {
                // Any other failure, from either service call, ends with the generic error alert
                // and leaves earlier data in place.
                await DisplayAlert("ERROR", AppResources.MessageGenericError, AppResources.btnClose);
            }
        }

        private void OnSearch_Tapped (object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        private async void BtnCreateNotify_Clicked (object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new NotificationCreatePage(Navigation));
        }

        void ListNotify_ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            ListNotify.SelectedItem = null;
        }

        private async void ViewHistoryNotification_Tapped(object sender, EventArgs e)
        {
            // Opening a notification's history needs connectivity; offline, an inline popup
            // message is shown instead of navigating.
            if(!notifyServices.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;
            }

            // The tapped Frame's binding context is the NotificationViewModel of that row.
            var _sender = sender as Frame;
            var notification = _sender.BindingContext as NotificationViewModel;
            IdNotification = notification.Id;
            Code = notification.Code;

            // Closes the side menu before pushing onto the detail navigation stack.
            RootPage.IsPresented = false;       
            await RootPage.Detail.Navigation.PushAsync(new NotificationHistoryDetailPage(Code, notification.Title, notification.CreationDate, notification.SendDate.Value));
        }

        /// <summary>
        /// Toggles one group's selection by removing it, flipping IsSelected and re-adding it.
        /// </summary>
        private void GroupSelected_Tapped(object sender, EventArgs e)
        {
            var _sender = sender as Label;
            var group = _sender.BindingContext as GroupViewModel;
            int groupId = group.Id;

            var value = NotificationList.Groups.Where(t => t.Id == groupId).FirstOrDefault();
            NotificationList.Groups.Remove(value);
            value.IsSelected =!value.IsSelected;
            NotificationList.Groups.Add(value);

            // Reassigning a newly sorted list reorders the groups by Id, so the name order set in
            // LoadNotifications is not kept after a toggle.
            NotificationList.Groups = NotificationList.Groups.OrderBy(t => t.Id).ToList();            
        }
    
        void StartDate_DateSelected(System.Object sender, DateChangedEventArgs e)
        {
            //Fix para evitar que hagan dobles llamadas al metodo DateSelected
            if(startSelectedDate != startDate.Date)
            {
                // A date change clears the search text so that the date filter applies alone.
                SearchBar.Text = "";
                startSelectedDate = startDate.Date;
                NotificationRangeDate();
            }
        }

        void EndDate_DateSelected(System.Object sender, DateChangedEventArgs e)
        {
            //Fix para evitar que hagan dobles llamadas al metodo DateSelected
            if(endSelectedDate != endDate.Date)
            {
                SearchBar.Text = "";
                endSelectedDate = endDate.Date;
                NotificationRangeDate();
            }
        }

        /// <summary>
        /// Filters by send date only when both dates are set. If both are cleared, it restores the
        /// full list. With one date missing, it leaves the shown list as it is and only refreshes
        /// ShowData.
        /// </summary>
        private void NotificationRangeDate()
        {
            if(startSelectedDate != null && endSelectedDate != null)
            {
                NotificationList.Notifications = allNotifications.Clone();
                
                var filteredList = new List<NotificationViewModel>();
                
                // Si ambas fechas son la de hoy
                if(startSelectedDate.Value == DateTime.Today && endSelectedDate.Value == DateTime.Today)
                {
                    // When both dates are today, only notifications sent today are kept.
                    filteredList = NotificationList.Notifications
                        .Where(p => p.SendDate.Value.Date == DateTime.Today.Date)
                        .ToList();
                }
                else
                {
                    // The range is inclusive and compares calendar dates only. With a start of the
                    // 3rd and an end of the 10th, a notification sent at 18:00 on the 10th is
                    // still kept.
                    filteredList = NotificationList.Notifications
                    .Where(p => p.SendDate.Value.Date >= startSelectedDate.Value.Date
                    && p.SendDate.Value.Date <= endSelectedDate.Value.Date).ToList();     
                }

                NotificationList.NotificationsToShow.Clear();
                NotificationList.NotificationsToShow = filteredList;
                // The clone taken above becomes the new unfiltered source for the next filter.
                allNotifications = NotificationList.Notifications;
            }
            else if(startSelectedDate == null && endSelectedDate == null)
            {
                NotificationList.NotificationsToShow.Clear();
                NotificationList.NotificationsToShow = allNotifications;
            }
            // The empty state shows whenever the resulting list has no items.
            NotificationList.ShowData = NotificationList.NotificationsToShow.Count > 0 ? true : false;
        }
    }
}
