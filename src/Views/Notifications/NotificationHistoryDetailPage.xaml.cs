/*
 * Shows the delivery history of one notification, identified by code, one day at a time, with
 * buttons to step between days, a group filter that refetches from the server and a yes/no answer
 * filter applied locally. The constructor stores the code, title and dates and sets up the
 * services and the view model; DoInitialize then loads the send date's entries, bounds the date
 * picker and fills both pickers. Changing the day or the group refetches that day's entries
 * through UpdateSearch, while the answer filter only narrows History into HistoryToShow. The
 * loadDone flag stops date changes made by the code from starting a second fetch.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHistoryDetailPage : Base.BaseContentPage
    {
        NotifyServices notifyService;
        ClientServices clientServices;
        /// <summary>
        /// Serves as BindingContext; History holds the last fetched entries and HistoryToShow holds
        /// what the list displays after the answer filter.
        /// </summary>
        private ViewModels.LogNotificationHistoryViewModel logHistoryViewModel;
        private string code;
        private string _notificationTitle;
        /// <summary>
        /// Id of the chosen answer option (0 all, 1 no, 2 yes); it is kept after a fetch so
        /// FilterByAnswer can apply it again to the new History.
        /// </summary>
        private int selectedResponseYesNo;
        private DateTime _creationDate;
        private DateTime _sendDate;
        private List<ViewModels.ResponseYesNoViewModel> _yesNoList;
        private List<ViewModels.GroupViewModel> _groups;

        public string NotificationTitle
        {
            get => _notificationTitle;
            set
            {
                if (string.Equals(_notificationTitle, value))
                    return;
                _notificationTitle = value;
                OnPropertyChanged(nameof(NotificationTitle));
            }
        }

        public DateTime CreationDate
        {
            get => _creationDate;
            set
            {
                if (DateTime.Equals(_creationDate, value))
                    return;
                _creationDate = value;
                OnPropertyChanged(nameof(CreationDate));
            }
        }

        // Sending date
        public DateTime SendDate
        {
            get => _sendDate;
            set
            {
                if (DateTime.Equals(_sendDate, value))
                    return;
                _sendDate = value;
                OnPropertyChanged(nameof(SendDate));
            }
        }

        private List<ViewModels.ResponseYesNoViewModel> YesNoList
        {
            get => _yesNoList;
            set
            {
                if (Equals(_yesNoList, value))
                    return;

                _yesNoList = value;
                OnPropertyChanged(nameof(YesNoList));
            }
        }

        private List<ViewModels.GroupViewModel> Groups
        {
            get => _groups;
            set
            {
                if (Equals(_groups, value))
                    return;

                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// False while a load or a day step is running, so datePiker_DateSelected ignores the date
        /// changes those paths make themselves.
        /// </summary>
        private bool loadDone;

        public NotificationHistoryDetailPage(string code, string title, DateTime creationDate, DateTime sendDate)
        {
            InitializeComponent();
            ForceRefreshOnAppearing = true;
            notifyService = new NotifyServices();
            clientServices = new ClientServices();
            BindingContext = logHistoryViewModel = new ViewModels.LogNotificationHistoryViewModel();

            this.code = code;
            NotificationTitle = title;
            CreationDate = creationDate;
            SendDate = sendDate;

            // Pull-to-refresh reloads the send date's history and sets the picker back to
            // SendDate, not to the day currently shown.
            ListHistory.RefreshCommand = new Command(RefreshListView);
        }

        protected override async Task DoInitialize()
        {
            activityIndicator.IsRunning = true;

            await LoadHistoryAsync();
            
            activityIndicator.IsRunning = false;
        }

        private async Task LoadHistoryAsync()
        {
            loadDone = false;
            // The range covers the whole calendar day of SendDate: a send time of 14:30 gives
            // 00:00:00 to 23:59:59 of that day.
            logHistoryViewModel.History = await notifyService.GetNotificationHistoryByCodeAsync(code, SendDate.Date, SendDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
            logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
            // The picker runs from the send date to now; setting Date here raises DateSelected,
            // which is ignored because loadDone is still false.
            datePiker.MinimumDate = SendDate;
            datePiker.MaximumDate = DateTime.Now;
            datePiker.Date = SendDate;

            await LoadGroups();
            // Set only after the pickers are filled, so date selection handling starts once
            // loading has finished.
            loadDone = true;
        }

        private async Task LoadGroups()
        {
            zenvevan.Resources.AppResources.Culture = Settings.CultureInfo;

            var groups = (await clientServices.GetUserGroupsByClient()).Select(g => new ViewModels.GroupViewModel
            {
                Id = g.IdGroup,
                GroupName = g.NameGroup,
                IsSelected = false
            }).ToList();

            // Adds the all-groups entry with Id 0, the same value UpdateSearch uses when no group
            // is passed; sorting by Id puts it before any positive ids.
            groups.Add(new ViewModels.GroupViewModel
            {
                Id = 0,
                GroupName = zenvevan.Resources.AppResources.lblAllGroups
            });

            Groups = groups.OrderBy(g => g.Id).ToList();
            GroupList.ItemsSource = Groups;
            GroupList.ItemDisplayBinding = new Binding("GroupName");

            // The ids 0, 1 and 2 are the codes FilterByAnswer reads: 0 shows everything, 2 means
            // yes and 1 means no.
            YesNoList = new List<ViewModels.ResponseYesNoViewModel>();
            lblTitle.Text = zenvevan.Resources.AppResources.notificationTitle + " " + NotificationTitle;
            YesNoList.Add(new ViewModels.ResponseYesNoViewModel() { Id = 0, Response = zenvevan.Resources.AppResources.pkrYesNoOptionAll, IsSelected = false });
            YesNoList.Add(new ViewModels.ResponseYesNoViewModel() { Id = 1, Response = zenvevan.Resources.AppResources.pkrYesNoOptionNo, IsSelected = false });
            YesNoList.Add(new ViewModels.ResponseYesNoViewModel() { Id = 2, Response = zenvevan.Resources.AppResources.pkrYesNoOptionYes, IsSelected = false });
            AnswerList.ItemsSource = YesNoList;
            AnswerList.ItemDisplayBinding = new Binding("Response");
        }

        /// <summary>
        /// Async void because Command takes a plain Action; the IsRefreshing flag hides the spinner
        /// once the reload ends.
        /// </summary>
        private async void RefreshListView()
        {
            ListHistory.IsRefreshing = true;
            await LoadHistoryAsync();
            ListHistory.IsRefreshing = false;
        }

        private async void btnPreviousDay(object sender, EventArgs e)
        {
            // Stops at the earliest allowed day, the send date, so the picker never goes below its
            // MinimumDate.
            if (datePiker.Date <= datePiker.MinimumDate.Date && datePiker.Date.Day <= datePiker.MinimumDate.Day)
                return;

            // Cleared so the DateSelected raised by the next assignment does not fetch again; this
            // handler resets filters and fetches itself.
            loadDone = false;
            DateTime previousDay = datePiker.Date.AddDays(-1);
            datePiker.Date = previousDay;
            // Setting SelectedIndex to -1 leaves SelectedItem null, so both picker handlers return
            // early instead of fetching or filtering.
            ResetFilters();
            await UpdateSearch(previousDay);
            loadDone = true;
        }

        private void ResetFilters()
        {
            SearchBar.Text = string.Empty;
            AnswerList.SelectedIndex = -1;
            GroupList.SelectedIndex = -1;
        }

        private async void btnNextDay(object sender, EventArgs e)
        {
            // Stops at today, the picker's MaximumDate.
            if (datePiker.Date >= datePiker.MaximumDate.Date && datePiker.Date.Day >= datePiker.MaximumDate.Day)
                return;

            loadDone = false;
            DateTime nextDay = datePiker.Date.AddDays(1);
            datePiker.Date = nextDay;
            ResetFilters();
            await UpdateSearch(nextDay);
            loadDone = true;
        }

        private async Task UpdateSearch(DateTime date, int groupId = 0)
        {
            activityIndicator.IsRunning = true;
            // Emptied first so the list shows nothing while the new day is fetched.
            logHistoryViewModel.HistoryToShow = new List<ViewModels.LogNotificationViewModel>();
            logHistoryViewModel.History = await notifyService.GetNotificationHistoryByCodeAsync(code, date.Date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), groupId);
            logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
            activityIndicator.IsRunning = false;
        }

        private void OnSearch_Tapped(object sender, EventArgs e)
        {
            // Only toggles visibility; no code here filters by the search text.
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        private void ListHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted and lets the same row be
            // tapped again.
            ListHistory.SelectedItem = null;
        }

        private void AnswerList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;

            // ResetFilters sets the index to -1, which leaves SelectedItem null; returning here
            // keeps that reset from filtering.
            if (picker.SelectedItem is null)
                return;

            selectedResponseYesNo = ((ViewModels.ResponseYesNoViewModel)picker.SelectedItem).Id;

            FilterByAnswer();
        }

        private void FilterByAnswer()
        {
            if (selectedResponseYesNo == 0)
            {
                logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
                return;
            }

            bool response = selectedResponseYesNo == 2;
            // Entries with no response are dropped for both yes and no and appear only under
            // option 0.
            logHistoryViewModel.HistoryToShow = logHistoryViewModel.History.Where(l => l.Response.HasValue).Where(l => l.Response.Value == response).ToList();
        }

        private async void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;

            if (picker.SelectedItem is null)
                return;
            
            var groupId = ((ViewModels.GroupViewModel)picker.SelectedItem).Id;
            // The group filter is done by the server for the picked day, then the current answer
            // choice is applied again to the new History.
            await UpdateSearch(datePiker.Date, groupId);
            FilterByAnswer();
        }

        private async void datePiker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Skips changes made while loading or while stepping days, which fetch by their own
            // path.
            if (!loadDone)
                return;

            // Filters are cleared and the day is fetched with the default group, so the group and
            // answer pickers start empty for each new date.
            ResetFilters();
            await UpdateSearch(datePiker.Date);
        }
    }
}
