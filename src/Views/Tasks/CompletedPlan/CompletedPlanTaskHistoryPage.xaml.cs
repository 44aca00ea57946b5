/*
 * Shows one task's log history within a plan, one day at a time, with a date picker limited to the
 * plan's lifetime. On initialization it fetches the plan, sets the picker's minimum to the plan
 * start and its maximum by plan state, then loads that day's history into a LogHistoryViewModel
 * that becomes the binding context. The previous and next buttons, the picker and the group list
 * all call UpdateSearch, which fetches the history for the picked day again and, when no group is
 * chosen, rebuilds the group filter list. Other handlers open the task's chat or pop back.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Settings;
using System;
using System.Linq;
using System.Threading.Tasks;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Tasks.CompletedPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompletedPlanTaskHistoryPage : BaseContentPage
	{
        readonly int idTask;
        readonly int idPlan;
        readonly string taskName;
        PlanViewModel CurrentPlan;
        readonly Core.PlanServices planServices;
        readonly TaskServices taskService;
        readonly LogHistoryViewModel logHistoryViewModel;
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public CompletedPlanTaskHistoryPage(int idTask, int idPlan,string taskName)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;

            this.idTask = idTask;
            this.idPlan = idPlan;
            this.taskName = taskName;

            taskService = new TaskServices();
            logHistoryViewModel = new LogHistoryViewModel();
            planServices = new Core.PlanServices();

            CurrentPlan = new PlanViewModel();
        }

        protected async override Task DoInitialize()
        {
            await LoadHistoryAsync();
        }

        private async Task LoadHistoryAsync()
        {
            try
            {
                CurrentPlan = await planServices.GetActivePlanByIdAsync(idPlan);

                // If the plan has no start time, .Value throws and the catch below skips the rest
                // of the setup.
                DateTime StartTime = CurrentPlan.StartTime.Value;

                datePiker.Date = DateTime.Now;
                datePiker.MinimumDate = StartTime;

                switch (CurrentPlan.State)
                {
                    case (int)Models.PlanStatus.Active:
                        // An active plan can be browsed up to one day past today, e.g. on 10 March
                        // the maximum is 11 March.
                        datePiker.MaximumDate = DateTime.Now.Date.AddDays(1);
                        break;
                    case (int)Models.PlanStatus.Completed:
                        // Completed and cancelled plans stop at the day they finished or were
                        // cancelled.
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
                // The icon is hidden when the configured icon name contains "no_icon".
                imgIconPlan.IsVisible = !Settings.PlanTypeIcon.Contains("no_icon");

                // UpdateSearch is not awaited, so the binding context is set before the history
                // arrives.
                UpdateSearch(datePiker.Date);

                BindingContext = logHistoryViewModel;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        void btnPreviousDay(object sender, EventArgs e)
        {
            // Comparing against the minimum's date lets a start time later in the day still allow
            // stepping back to the start day.
            if (datePiker.Date > datePiker.MinimumDate.Date)
            {
                DateTime newDate = datePiker.Date.AddDays(-1);

                datePiker.Date = newDate;

                // Clearing the search text and the group makes UpdateSearch rebuild the group list
                // for the new day.
                SearchBar.Text = string.Empty;

                logHistoryViewModel.SelectedGroup = null;

                UpdateSearch(newDate);
            }
        }

        void btnNextDay(object sender, EventArgs e)
        {
            if (datePiker.Date < datePiker.MaximumDate.Date)
            {
                DateTime newDate = datePiker.Date.AddDays(1);

                datePiker.Date = newDate;

                SearchBar.Text = string.Empty;

                logHistoryViewModel.SelectedGroup = null;

                UpdateSearch(newDate);
            }
        }

        /// <summary>
        /// An idGroup of 0 matches the "all groups" entry built below.
        /// </summary>
        async void UpdateSearch(DateTime date, int idGroup = 0)
        {
            activityIndicator.IsRunning = true;

            try
            {
                // The window covers the whole day, e.g. 5 March becomes 5 March 00:00:00 to 5
                // March 23:59:59.
                logHistoryViewModel.History = await taskService.GetHistoryTaskById(idTask, date.Date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);

                // The group list is rebuilt only for an unfiltered load, so picking a group keeps
                // the full list of choices.
                if (idGroup == 0 && logHistoryViewModel.SelectedGroup == null)
                {
                    // Flattens the groups of every entry and keeps one per Id and Name pair, so
                    // the same Id with two names gives two entries.
                    var Groups = logHistoryViewModel.History.SelectMany(x => x.GroupList).GroupBy(x => new { x.Id, x.Name }).Select(x => x.FirstOrDefault()).Select(g => new GroupViewModel { Id = g.Id, GroupName = g.Name, IsSelected = false }).ToList();

                    Groups.Add(new GroupViewModel { Id = 0, GroupName = zenvevan.Resources.AppResources.lblAllGroups });

                    // Ordering by Id puts the "all groups" entry (Id 0) ahead of any group with a
                    // positive Id.
                    Groups = Groups.OrderBy(g => g.Id).ToList();

                    logHistoryViewModel.Groups = Groups;

                }

                logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                activityIndicator.IsRunning = false;
            }
        }

        void OnSearch_Tapped(object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        async void ViewChat_Tapped(object sender, EventArgs e)
        {

            RootPage.IsPresented = false;

            // Removing this page first means going back from the chat does not return here.
            RootPage.Detail.Navigation.RemovePage(this);

            await RootPage.Detail.Navigation.PushAsync(new ChatPage(idTask, idPlan, taskName));

        }

        async void Task_Tapped(object sender, EventArgs e)
        {

            RootPage.IsPresented = false;

            await RootPage.Detail.Navigation.PopAsync();

        }

        void ListHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a tapped row from staying highlighted.
            ListHistory.SelectedItem = null;
        }

        void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When SelectedGroup is null, as after a day change resets it, reading Id throws and
            // the empty catch ignores it.
            try { UpdateSearch(datePiker.Date, logHistoryViewModel.SelectedGroup.Id); }
            catch (Exception) { }
        }

        void DatePiker_DateSelected(object sender, DateChangedEventArgs e)
        {
            SearchBar.Text = string.Empty;

            logHistoryViewModel.SelectedGroup = null;

            UpdateSearch(datePiker.Date);
        }
    }
}
