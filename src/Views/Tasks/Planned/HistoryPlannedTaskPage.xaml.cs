/*
 * Shows one calendar day of a task's history log at a time, limited to the dates its plan allows
 * and optionally filtered by group. The constructor stores the ids, appends an all-groups entry
 * with id 0 and sorts the groups by id. DoInitialize then runs LoadHistoryAsync, which fetches the
 * plan, bounds the date picker, loads the first day and binds the view model. After that, the day
 * buttons, the date picker and the group picker all call UpdateSearch, which refetches the
 * selected day for the selected group. IsPlannedTask decides throughout which plan and history
 * service calls are used.
 */
using Newtonsoft.Json;
using zenvevan.Core;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Tasks.Planned
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPlannedTaskPage : BaseContentPage
    {
        string taskName;
        int idTask;
        int idPlan;
        bool isPlannedTask;
        /// <summary>
        /// Group filter chosen in GroupList; 0 is the all-groups entry and is the default until a
        /// group is picked.
        /// </summary>
        int idGroup;
        List<GroupViewModel> groups;
        /// <summary>
        /// Set only by LoadHistoryAsync; btnPreviousDay reads its StartTime, so the day buttons
        /// depend on loading having succeeded.
        /// </summary>
        PlanViewModel CurrentPlan;
        PlanServices PlanServiceRequester;
        TaskServices taskService;
        /// <summary>
        /// Becomes the BindingContext; UpdateSearch replaces its History and HistoryToShow on each
        /// fetch.
        /// </summary>
        LogHistoryViewModel logHistoryViewModel;

        /// <summary>
        /// The as cast yields null when the application's main page is some other type.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        string TaskName
        {
            get => taskName;
            set
            {
                if (string.Equals(taskName, value))
                    return;

                taskName = value;
                OnPropertyChanged();
            }
        }

        private int IdTask
        {
            get => idTask;
            set
            {
                if (idTask == value) return;
                idTask = value;
                OnPropertyChanged();
            }
        }

        private int IdPlan
        {
            get => idPlan;
            set
            {
                if (idPlan == value) return;
                idPlan = value;
                OnPropertyChanged();
            }
        }

        private bool IsPlannedTask
        {
            get => isPlannedTask;
            set
            {
                if (isPlannedTask == value) return;
                isPlannedTask = value;
                OnPropertyChanged();
            }
        }
        private int IdGroup
        {
            get => idGroup;
            set
            {
                if (idGroup == value) return;
                idGroup = value;
                OnPropertyChanged();
            }
        }
        List<GroupViewModel> Groups
        {
            get => groups;
            set
            {
                if (Equals(groups, value)) return;
                groups = value;
                OnPropertyChanged();
            }
        }


        public HistoryPlannedTaskPage(int idTask, int idPlan, List<GroupViewModel> groups, string name, bool isPlannedTask = false)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;
            Groups = new List<GroupViewModel>();
            IdTask = idTask;
            IdPlan = idPlan;
            IsPlannedTask = isPlannedTask;
            // Set before AppResources.lblAllGroups is read so the all-groups label comes out in
            // the user's culture.
            AppResources.Culture = Settings.CultureInfo;
            // The entry is added to the caller's own list, so the caller sees it too; with id 0 it
            // sorts first below whenever the real group ids are positive.
            groups.Add(new GroupViewModel()
            {
                Id = 0,
                GroupName = AppResources.lblAllGroups
            });

            Groups = groups.OrderBy(g => g.Id).ToList();
            TaskName = name;
        }

        protected override async Task DoInitialize()
        {
            await LoadHistoryAsync();
        }

        private async Task LoadHistoryAsync()
        {
            try
            {
                taskService = new TaskServices();
                logHistoryViewModel = new LogHistoryViewModel();
                PlanServiceRequester = new PlanServices();
                CurrentPlan = new PlanViewModel();
                if (IsPlannedTask)
                {
                    // A planned task's plan is a template: its history starts on its creation day.
                    var plan = await PlanServiceRequester.InactivePlanDetail(IdPlan);
                    CurrentPlan = new PlanViewModel { Name = plan.Name, StartTime = plan.CreationDate };
                }
                else
                    CurrentPlan = await PlanServiceRequester.GetActivePlanByIdAsync(IdPlan);

                DateTime startTime = CurrentPlan.StartTime.Value;
                datePiker.Date = DateTime.Now;
                datePiker.MinimumDate = startTime;
                switch (CurrentPlan.State)
                {
                    //active
                    case (int)Models.PlanStatus.Active:
                        // An active plan may be browsed up to tomorrow: if today is 10 March, the
                        // maximum is 11 March.
                        datePiker.MaximumDate = DateTime.Now.Date.AddDays(1);
                        break;
                    //completed
                    case (int)Models.PlanStatus.Completed:
                        // A completed plan ends on its finish day, a cancelled one on its cancel
                        // day; a missing time throws and is handled by the catch.
                        datePiker.MaximumDate = CurrentPlan.FinishTime.Value.Date;
                        break;
                    //cancelled
                    case (int)Models.PlanStatus.Cancelled:
                        datePiker.MaximumDate = CurrentPlan.CancelTime.Value.Date;
                        break;
                    default:
                        // Here the maximum carries the current time, but btnNextDay compares
                        // against its Date, so today is still the last reachable day.
                        datePiker.MaximumDate = DateTime.Now;
                        break;
                }
                // A planned task first loads the plan's first day and moves the picker there; any
                // other task loads today.
                if (IsPlannedTask)
                {
                    datePiker.Date = startTime.Date;
                    // The window covers one whole day, e.g. 5 May 00:00:00 to 5 May 23:59:59;
                    // group id 0 requests all groups.
                    logHistoryViewModel.History = await taskService.GetHistoryPlannedTaskById
                        (IdTask, startTime.Date, startTime.Date.AddHours(23).AddMinutes(59).AddSeconds(59), 0);
                }
                else
                {
                    var currentTime = DateTime.Now;
                    logHistoryViewModel.History = await taskService.GetHistoryTaskById
                            (IdTask, currentTime.Date, currentTime.Date.AddHours(23).AddMinutes(59).AddSeconds(59), 0);
                }
                // HistoryToShow starts as the same full list that was just fetched.
                logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
                lblPlanName.Text = CurrentPlan.Name;
                imgIconPlan.Source = Settings.PlanTypeIcon;
                // The icon is hidden when the configured icon name contains "no_icon".
                imgIconPlan.IsVisible = !Settings.PlanTypeIcon.Contains("no_icon");

                BindingContext = logHistoryViewModel;
                GroupList.ItemsSource = Groups;
                GroupList.ItemDisplayBinding = new Binding("GroupName");
            }
            catch (Exception ex)
            {
                // Any failure, including a plan with no StartTime or no finish/cancel time, leaves
                // nothing to browse, so the error is shown and the page is left.
                Console.WriteLine(ex);
                await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Steps back one day but never before the plan's start: with start 1 May and the picker on
        /// 1 May, 30 April is rejected and 1 May is reloaded. The search text is cleared, and the
        /// current group is kept.
        /// </summary>
        void btnPreviousDay(object sender, EventArgs e)
        {
            DateTime date = datePiker.Date;
            var newDate = date.AddDays(-1);
            DateTime start = CurrentPlan.StartTime.Value.Date;
            if (newDate < start)
            {
                newDate = newDate.AddDays(1);
            }
            datePiker.Date = newDate;
            SearchBar.Text = "";
            UpdateSearch(newDate, IdGroup);
        }

        /// <summary>
        /// Steps forward one day, capped at the picker's maximum day; for an active plan on 10
        /// March, this goes no further than 11 March.
        /// </summary>
        void btnNextDay(object sender, EventArgs e)
        {
            DateTime date = datePiker.Date;
            var newDate = date.AddDays(1);
            DateTime end = datePiker.MaximumDate.Date;
            if (newDate > end)
            {
                newDate = newDate.AddDays(-1);
            }
            datePiker.Date = newDate;
            SearchBar.Text = "";
            UpdateSearch(newDate, IdGroup);
        }

        /// <summary>
        /// Refetches the calendar day containing date for idGroup (0 means all groups) and resets
        /// HistoryToShow to the new full list.
        /// </summary>
        async void UpdateSearch(DateTime date, int idGroup = 0)
        {

            if (IsPlannedTask)
            {
                logHistoryViewModel.History = await taskService.GetHistoryPlannedTaskById
                    (IdTask, date.Date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);
            }
            else
            {
                logHistoryViewModel.History = await taskService.GetHistoryTaskById
                        (IdTask, date.Date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);
            }
            logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
        }

        void OnSearch_Tapped(object sender, EventArgs e)
        {
            // Each tap toggles the search bar between shown and hidden.
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        async void Task_Tapped(object sender, EventArgs e)
        {
            // Clears RootPage.IsPresented, then pushes the task page onto RootPage.Detail's
            // navigation stack rather than this page's own stack.
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new PlannedTaskPage(IdPlan, IdTask, TaskName));
        }

        void ListHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps a row from staying highlighted and lets the same row be
            // selected again.
            ListHistory.SelectedItem = null;
        }

        private void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var group = (GroupViewModel)((Picker)sender).SelectedItem;
            var id = group.Id;
            // Stored so that later day changes keep this group filter.
            IdGroup = id;

            // Keeps the shown day and reloads it for the newly chosen group.
            UpdateSearch(datePiker.Date, id);
        }

        private void DatePiker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Reloads the picked day with the group filter currently chosen.
            UpdateSearch(datePiker.Date, IdGroup);
        }
    }
}
