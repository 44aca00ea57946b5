/*
 * Shows the log history of one task for a single day within a plan, with controls to step between
 * days, filter by group, open the task's chat or go back. LoadHistoryAsync loads the plan, bounds
 * the date picker by the plan's state and runs the first query. After that, the day buttons, the
 * date picker and the group picker each re-query through UpdateSearch. All of these share the
 * LogHistoryViewModel and TaskServices instances created in LoadHistoryAsync, so UpdateSearch must
 * not run before that method has assigned them.
 */
using Microcharts.Forms;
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
using zenvevan.Core;
using System.Threading.Tasks;

namespace zenvevan.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserHistoryTaskPage : BaseContentPage
    {
        #region Properties
        private int _idTask;
        private int _idPlan;
        private string _taskName;
        private bool _chatEnabled;
        private int _idGroup;
        private List<GroupViewModel> _groups;
        /// <summary>
        /// Read on every access and cast with as, so it is null whenever the application's main
        /// page is not a UserMainPage.
        /// </summary>
        UserMainPage RootPage => Application.Current.MainPage as UserMainPage;
        PlanViewModel CurrentPlan;
        PlanServices PlanServiceRequester;
        private TaskServices taskService;
        private LogHistoryViewModel logHistoryViewModel;

        #region PropertyBindng
        /// <summary>
        /// Each of these private properties raises a change notification only when the new value
        /// differs from the stored one.
        /// </summary>
        private int IdTask
        {
            get { return _idTask; }
            set
            {
                if (_idTask == value)
                    return;

                _idTask = value;
                OnPropertyChanged(nameof(IdTask));
            }
        }
        private int IdPlan
        {
            get { return _idPlan; }
            set
            {
                if (_idPlan == value)
                    return;

                _idPlan = value;
                OnPropertyChanged(nameof(IdPlan));
            }
        }
        private string TaskName
        {
            get { return _taskName; }
            set
            {
                if (string.Equals(_taskName, value, StringComparison.Ordinal))
                    return;

                _taskName = value;
                OnPropertyChanged(nameof(TaskName));
            }
        }

        private bool ChatEnabled
        {
            get { return _chatEnabled; }
            set
            {
                if (_chatEnabled == value)
                    return;

                _chatEnabled = value;
                OnPropertyChanged(nameof(ChatEnabled));
            }
        }
        private int IdGroup
        {
            get { return _idGroup; }
            set
            {
                if (_idGroup == value)
                    return;

                _idGroup = value;
                OnPropertyChanged(nameof(IdGroup));
            }
        }
        private List<GroupViewModel> Groups
        {
            get { return _groups; }
            set
            {
                // For a List, Equals compares references, so assigning any new list raises the
                // notification even if its contents match.
                if (Equals(_groups, value))
                    return;

                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        #endregion
        #endregion

        public UserHistoryTaskPage(int idTask
            , int idPlan
            , string taskName
            , List<GroupViewModel> groups
            , bool isChatEnabled = false)
        {
            InitializeComponent();
            ListHistory.ItemTemplate = CreateHistoryItemTemplate();
            ForceRefreshOnAppearing = true;

            // Starts empty and is replaced by the first query that has no group filter.
            Groups = new List<GroupViewModel>();
            this.IdTask = idTask;
            this.IdPlan = idPlan;
            this.TaskName = taskName;
            this.ChatEnabled = isChatEnabled;
        }

        protected override async Task DoInitialize()
        {
            // All of the page's loading runs through this one call.
            await LoadHistoryAsync();
        }
        /// <summary>
        /// Load the History of the current task
        /// </summary>
        private async Task LoadHistoryAsync()
        {
            try
            {


                activityIndicator.IsRunning = true;
                taskService = new TaskServices();
                logHistoryViewModel = new LogHistoryViewModel();
                PlanServiceRequester = new PlanServices();
                CurrentPlan = new PlanViewModel();
                CurrentPlan = await PlanServiceRequester.GetActivePlanByIdAsync(IdPlan);
                datePiker.Date = DateTime.Now;
                // StartTime must be set, because .Value throws on null. Any exception lands in the
                // catch below, which stops the indicator and tells the user the load failed.
                datePiker.MinimumDate = CurrentPlan.StartTime.Value;
                // State is compared with PlanStatus values cast to int. For an active plan viewed
                // on 10 March, the picker may go up to 11 March. A completed or cancelled plan
                // stops at its finish or cancel date. Any other state stops at the current moment,
                // time included.
                switch (CurrentPlan.State)
                {
                    case (int)Models.PlanStatus.Active:
                        datePiker.MaximumDate = DateTime.Now.Date.AddDays(1);
                        break;
                    case (int)Models.PlanStatus.Completed:
                        datePiker.MaximumDate = CurrentPlan.FinishTime.Value.Date;
                        break;
                    case (int)Models.PlanStatus.Cancelled:
                        datePiker.MaximumDate = CurrentPlan.CancelTime.Value.Date;
                        break;
                    default:
                        datePiker.MaximumDate = DateTime.Now;
                        break;
                }

                lblPlanName.Text = CurrentPlan.Name;
                imgIconPlan.Source = Settings.PlanTypeIcon;
                // The icon is hidden when its path contains "no_icon".
                imgIconPlan.IsVisible = !Settings.PlanTypeIcon.Contains("no_icon");
                //Need to make the update with the last day date
                await UpdateSearch(datePiker.Date);
                // The binding context is assigned only after the query, so the view first binds to
                // a view model that already holds history.
                BindingContext = logHistoryViewModel;
                activityIndicator.IsRunning = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                activityIndicator.IsRunning = false;
                // The binding context is still assigned on failure, so the page binds to whatever
                // the view model holds so far.
                BindingContext = logHistoryViewModel;
                await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        /// <summary>
        /// Moves to the previous day when pressing the left icon
        /// </summary>
        private async void btnPreviousDay(object sender, EventArgs e)
        {
            // Compares against the date part of the minimum, so the picker never moves earlier
            // than the plan's start day.
            if (datePiker.Date <= datePiker.MinimumDate.Date)
                return;

            var previousDate = datePiker.Date.AddDays(-1);
            datePiker.Date = previousDate;

            //Need to clear the search so it shows all the history of the day
            SearchBar.Text = string.Empty;
            await UpdateSearch(previousDate);
        }

        /// <summary>
        /// Moves to the next day when pressing the right icon
        /// </summary>
        private async void btnNextDay(object sender, EventArgs e)
        {
            // Symmetric guard against the maximum date chosen from the plan's state.
            if (datePiker.Date >= datePiker.MaximumDate.Date)
                return;

            var nextDate = datePiker.Date.AddDays(1);
            datePiker.Date = nextDate;

            //Need to clear the search so it shows all the history of the day
            SearchBar.Text = string.Empty;
            await UpdateSearch(nextDate);
        }

        /// <summary>
        /// Update the search based on a date
        /// </summary>
        private async Task UpdateSearch(DateTime date, int idGroup = 0)
        {
            activityIndicator.IsRunning = true;

            // The range starts at the given date and ends at 23:59:59 of the same day. For
            // example, a date of 5 March queries from 5 March up to 5 March 23:59:59. A group id
            // of 0 is the id used for the "all groups" entry.
            logHistoryViewModel.History = await taskService.GetHistoryTaskById(IdTask
                , date
                , date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);

            // The group list is rebuilt only on queries without a group filter, so a filtered
            // result does not shrink the choices in the picker.
            if (idGroup == 0)
            {
                // Set up Group list for Picker
                var _groups = logHistoryViewModel.History.SelectMany(x => x.GroupList)
                .GroupBy(x => new { x.Id, x.Name })
                .Select(x => x.FirstOrDefault());
                Groups = _groups.Select(g => new GroupViewModel(){
                  Id = g.Id,
                  GroupName = g.Name,
                  IsSelected = false
                }).ToList();
                Groups.Add(new GroupViewModel{ Id=0, GroupName=AppResources.lblAllGroups});
                // Ordering by Id places the "all groups" entry (Id 0) before any group with a
                // positive id.
                Groups = Groups.OrderBy(g => g.Id).ToList();
                logHistoryViewModel.Groups = Groups;
            }
            // The full query result is shown, which matches callers clearing the search text
            // before querying.
            logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Shows or hides the search bar in the header
        /// </summary>
        private void OnSearch_Tapped(object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        /// <summary>
        /// Create a new chat page
        /// </summary>
        private async void ViewChat_Tapped(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            // The history page is removed before the chat page is pushed, so going back from the
            // chat skips this page.
            RootPage.Detail.Navigation.RemovePage(this);
            await RootPage.Detail.Navigation.PushAsync(new ChatPage(this.IdTask, this.IdPlan, TaskName));
        }
        private async void Task_Tapped(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            // Closes the side menu and returns to the page beneath this one in the detail
            // navigation stack.
            await RootPage.Detail.Navigation.PopAsync();
        }
        private async void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A null selection is ignored. Choosing the Id 0 entry runs an unfiltered query,
                // which rebuilds the group list. Any exception from the query is caught and
                // ignored, so the page keeps its current content.
                if (logHistoryViewModel.SelectedGroup != null)
                {
                    IdGroup = logHistoryViewModel.SelectedGroup.Id;
                    await UpdateSearch(datePiker.Date, IdGroup);
                }
            }
            catch (Exception) { }
        }

        private async void DatePiker_DateSelected(object sender, DateChangedEventArgs e)
        {
            SearchBar.Text = string.Empty;
            // A newly picked date clears the search text and queries with no group filter, which
            // also rebuilds the group list.
            await UpdateSearch(datePiker.Date);
        }
    }
}
