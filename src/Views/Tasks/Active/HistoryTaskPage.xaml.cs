/*
 * Shows one task's history log for a single day, bounded by the dates of the plan the task belongs
 * to. LoadHistoryAsync fetches the plan, limits the date picker to the plan's range, fills the
 * header and runs the first UpdateSearch. The previous-day and next-day buttons, the date picker
 * and the group picker all go through UpdateSearch. UpdateSearch fetches that day's entries into
 * the shared view model and rebuilds the group choices from them. The chat and task taps swap or
 * pop pages on the root page's detail navigation stack.
 */
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Core.ApiServices;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Tasks.Active
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryTaskPage : BaseContentPage
    {
        /// <summary>
        /// Resolved on each access; the navigation handlers rely on the app's main page being a
        /// MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        private readonly int idTask;
        private readonly int idPlan;
        private readonly string taskName;
        /// <summary>
        /// Replaced by the fetched plan in LoadHistoryAsync.
        /// </summary>
        private PlanViewModel CurrentPlan;

        private readonly PlanServices planServices;
        private readonly TaskServices taskService;
        /// <summary>
        /// Single instance used as BindingContext; UpdateSearch writes its History, Groups and
        /// HistoryToShow, and the date handlers clear its SelectedGroup.
        /// </summary>
        private readonly LogHistoryViewModel logHistoryViewModel;

        public HistoryTaskPage(int idTask, int idPlan, string taskName)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;

            this.idTask = idTask;
            this.idPlan = idPlan;
            this.taskName = taskName;
            taskService = new TaskServices();
            logHistoryViewModel = new LogHistoryViewModel();
            planServices = new PlanServices();
            CurrentPlan = new PlanViewModel();
        }

        protected override async Task DoInitialize()
        {
            await LoadHistoryAsync();
        }

        private async Task LoadHistoryAsync()
        {
            try
            {
                CurrentPlan = await planServices.GetActivePlanByIdAsync(idPlan);

                DateTime startTime = CurrentPlan.StartTime.Value;
                datePiker.Date = System.DateTime.Now;
                datePiker.MinimumDate = startTime;

                // The upper date bound depends on plan state: an active plan allows up to tomorrow
                // (on 10 March, up to 11 March), a finished or cancelled plan stops at that day,
                // and any other state stops at now.
                switch (CurrentPlan.State)
                {
                    case (int)Models.PlanStatus.Active:
                        datePiker.MaximumDate = System.DateTime.Now.Date.AddDays(+1);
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
                imgIconPlan.IsVisible = !Settings.PlanTypeIcon.Contains("no_icon");

                // Not awaited: UpdateSearch runs to its first await and returns, so BindingContext
                // is assigned while the history request is still pending.
                UpdateSearch(datePiker.Date);
                BindingContext = logHistoryViewModel;
            }
            catch (Exception e)
            {
                // Any failure, including a missing start, finish or cancel time, is only logged
                // and leaves the page without a binding context.
                System.Console.WriteLine(e);
            }
        }

        private void btnPreviousDay(object sender, EventArgs e)
        {
            // Compares against MinimumDate.Date so the plan's start day stays reachable: with a
            // start of 5 March 14:00, the picker can move from 6 March to 5 March but no earlier.
            if (datePiker.Date > datePiker.MinimumDate.Date)
            {
                DateTime dateSelected = datePiker.Date.AddDays(-1);
                datePiker.Date = dateSelected;
                // Search text and group are reset so the new day loads unfiltered and its group
                // list is rebuilt.
                SearchBar.Text = string.Empty;
                logHistoryViewModel.SelectedGroup = null;
                UpdateSearch(dateSelected);
            }
        }

        private void btnNextDay(object sender, EventArgs e)
        {
            // Stops at MaximumDate.Date, so an active plan can go at most one day past today.
            if (datePiker.Date < datePiker.MaximumDate.Date)
            {
                DateTime dateSelected = datePiker.Date.AddDays(+1);
                datePiker.Date = dateSelected;
                SearchBar.Text = string.Empty;
                logHistoryViewModel.SelectedGroup = null;
                UpdateSearch(dateSelected);
            }
        }

        private async void UpdateSearch(DateTime date, int idGroup = 0)
        {
            activityIndicator.IsRunning = true;

            // Fetches one whole day, from midnight to 23:59:59; for 5 March that is 5 March
            // 00:00:00 to 5 March 23:59:59.
            logHistoryViewModel.History = await taskService.GetHistoryTaskById(idTask, date.Date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);
            // Groups are rebuilt only for the unfiltered load or when the list is missing or
            // empty, so picking a group keeps the full choice list instead of shrinking it to that
            // group's entries.
            if (idGroup == 0 || logHistoryViewModel.Groups == null || logHistoryViewModel.Groups.Count == 0)
            {
                // Flattens the groups of every entry and keeps one per Id and Name pair, so two
                // entries that both carry group 3 "A" give a single choice.
                List<GroupViewModel> lstGroups = logHistoryViewModel.History
                                            .SelectMany(x => x.GroupList)
                                            .GroupBy(x => new { x.Id, x.Name })
                                            .Select(x => x.FirstOrDefault())
                                            .Select(g => new GroupViewModel
                                            {
                                                Id = g.Id,
                                                GroupName = g.Name,
                                                IsSelected = false
                                            }).ToList();
                // Id 0 stands for all groups, the same value UpdateSearch uses when no group is
                // chosen.
                lstGroups.Add(new GroupViewModel
                {
                    Id = 0,
                    GroupName = AppResources.lblAllGroups
                });

                // Ordering by Id puts the all-groups entry first when every other Id is positive.
                lstGroups = lstGroups.OrderBy(g => g.Id).ToList();
                logHistoryViewModel.Groups = lstGroups;
            }
            // The full fetched list is shown; the search bar text is not applied here.
            logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;

            activityIndicator.IsRunning = false;
        }

        private void OnSearch_Tapped(object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        private async void ViewChat_Tapped(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            // The history page is removed before the chat is pushed, so going back from the chat
            // skips it.
            RootPage.Detail.Navigation.RemovePage(this);
            await RootPage.Detail.Navigation.PushAsync(new ChatPage(this.idTask, this.idPlan, this.taskName));
        }

        private async void Task_Tapped(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PopAsync();
        }

        private void ListHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows unhighlighted and lets the same row raise the
            // event again.
            ListHistory.SelectedItem = null;
        }

        private void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The empty catch absorbs the case where SelectedGroup is null, as when the date
                // handlers clear it.
                UpdateSearch(datePiker.Date, logHistoryViewModel.SelectedGroup.Id);
            }
            catch (Exception)
            {
            }
        }

        private void DatePiker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Xamarin.Forms raises DateSelected whenever Date changes, including when the day
            // buttons or LoadHistoryAsync assign it.
            SearchBar.Text = string.Empty;
            logHistoryViewModel.SelectedGroup = null;
            UpdateSearch(datePiker.Date);
        }
    }
}
