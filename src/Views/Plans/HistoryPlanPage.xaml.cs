/*
 * Shows a plan's history log one day at a time, with a date picker, previous and next day buttons,
 * a group filter and a search bar. The constructor stores the plan id and detail type, and the
 * DoInitialize override runs LoadHistoryAsync. That method loads the plan, fetches the entries of
 * its start day, builds the group choices and binds the page to the shared LogHistoryViewModel.
 * Later date or group changes go through UpdateSearch, which refetches one day and replaces
 * History and HistoryToShow. Inactive (template) plans use different plan and history calls from
 * activated plans at every step.
 */
namespace zenvevan.Views.Plans
{
    #region Namespaces

    using zenvevan.Controls;
    using zenvevan.Core;
    using zenvevan.Core.Helpers;
    using zenvevan.Models;
    using zenvevan.Models.Chat;
    using zenvevan.Models.Users;
    using zenvevan.Resources;
    using zenvevan.ViewModels;
    using zenvevan.ViewModels.Base;
    using zenvevan.Views.Base;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    #endregion Namespaces

    /// <summary>
    /// Defines the <see cref="HistoryPlanPage" />.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPlanPage : BaseContentPage
    {
        /// <summary>
        /// Gets the RootPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// Defines the TypePlanDetail.
        /// </summary>
        private TypePlanDetail typePlanDetail;

        /// <summary>
        /// Defines the idPlan.
        /// </summary>
        private int idPlan;

        /// <summary>
        /// Defines the idGroup.
        /// </summary>
        private int idGroup;

        /// <summary>
        /// Defines the groups.
        /// </summary>
        private List<ViewModels.GroupViewModel> groups;

        /// <summary>
        /// Gets or sets the TypePlanDetail.
        /// </summary>
        private TypePlanDetail TypePlanDetail
        {
            get { return typePlanDetail; }
            set
            {
                // Equal values return early, so no change notifications fire for them.
                if (typePlanDetail == value)
                    return;
                typePlanDetail = value;
                // PlanType is computed from this value, so bindings to it are notified as well.
                OnPropertyChanged(nameof(PlanType));
                OnPropertyChanged("TypePlanDetail");
            }


        }

        /// <summary>
        /// Gets or sets the IdPlan.
        /// </summary>
        private int IdPlan
        {
            get { return idPlan; }
            set
            {
                if (idPlan == value)
                    return;
                idPlan = value;
                OnPropertyChanged("IdPlan");
            }
        }

        int IdGroup
        {
            get { return idGroup; }
            set
            {
                if (idGroup == value)
                    return;
                idGroup = value;
                OnPropertyChanged("IdGroup");
            }
        }

        /// <summary>
        /// Gets or sets the Groups.
        /// </summary>
        private List<ViewModels.GroupViewModel> Groups
        {
            get { return groups; }
            set
            {
                // List does not override Equals, so this compares references: assigning a new list
                // with the same items still raises the notification.
                if (object.Equals(groups, value))
                    return;

                groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// Gets the PlanType.
        /// </summary>
        public string PlanType
        {
            get
            {
                // Maps the detail type to a resource label, and any other value gives "Unknown".
                // Inactive and active plans both get lblActivePlans.
                return
                    TypePlanDetail == TypePlanDetail.InactivePlan ? AppResources.lblActivePlans :
                    TypePlanDetail == TypePlanDetail.ActivePlan ? AppResources.lblActivePlans :
                    TypePlanDetail == TypePlanDetail.CompletedPlan ? AppResources.lblCompletedPlans :
                    TypePlanDetail == TypePlanDetail.CancelledPlan ? AppResources.lblCancelledPlans : "Unknown";
            }
        }

        /// <summary>
        /// Defines the planServiceRequester.
        /// </summary>
        PlanServices PlanServiceRequester;

        /// <summary>
        /// Defines the logHistoryViewModel.
        /// </summary>
        LogHistoryViewModel logHistoryViewModel;

        /// <summary>
        /// Defines the Plan.
        /// </summary>
        PlanViewModel Plan;

        /// <summary>
        /// Defines the CurrentPlan.
        /// </summary>
        PlanViewModel CurrentPlan;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryPlanPage"/> class.
        /// </summary>
        /// <param name="idPlan">The idPlan<see cref="int"/>.</param>
        /// <param name="typePlanDetail">The typePlanDetail<see cref="TypePlanDetail"/>.</param>
        public HistoryPlanPage(int idPlan, TypePlanDetail typePlanDetail)
        {
            this.InitializeComponent();
            // The row template is built in code and assigned before any data is bound.
            ListHistory.ItemTemplate = CreateHistoryItemTemplate();
            this.ForceRefreshOnAppearing = true;
            this.Plan = new PlanViewModel();
            this.Groups = new List<ViewModels.GroupViewModel>();
            this.IdPlan = idPlan;
            this.TypePlanDetail = typePlanDetail;
            PlanServiceRequester = new PlanServices();
            logHistoryViewModel = new LogHistoryViewModel();
        }

        /// <summary>
        /// The DoInitialize.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        protected override async Task DoInitialize()
        {
            await LoadHistoryAsync();
        }

        /// <summary>
        /// The LoadHistoryAsync.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task LoadHistoryAsync()
        {
            try
            {
                // A new service instance is created on every load, replacing the one made in the
                // constructor.
                PlanServiceRequester = new PlanServices();
                CurrentPlan = new PlanViewModel();
                //create plan viewmodel
                if (TypePlanDetail == TypePlanDetail.InactivePlan)
                {
                    // A template plan is read from its own endpoint; its history starts on its creation day.
                    var template = await PlanServiceRequester.InactivePlanDetail(IdPlan);
                    CurrentPlan = new PlanViewModel { Name = template.Name, StartTime = template.CreationDate };
                }
                else
                {
                    CurrentPlan = await PlanServiceRequester.GetActivePlanByIdAsync(IdPlan);
                }

                // StartTime.Value throws when the plan has no start time. The outer catch then
                // only logs it, so the page is never bound.
                DateTime StartDay = CurrentPlan.StartTime.Value;

                if (TypePlanDetail == TypePlanDetail.InactivePlan)
                {
                    datePiker.Date = StartDay;
                    // Requests a one-day window from 00:00:00 to 23:59:59 of the start day. Group
                    // id 0 is also the id UpdateGroups gives the "all groups" choice.
                    logHistoryViewModel.History = await PlanServiceRequester.GetHistoryPlanById(IdPlan, StartDay.Date, StartDay.Date.AddHours(23).AddMinutes(59).AddSeconds(59), 0);
                }
                else
                {
                    datePiker.Date = StartDay;
                    logHistoryViewModel.History = await PlanServiceRequester.GetHistoryActivatedPlanById(IdPlan, StartDay.Date, StartDay.Date.AddHours(23).AddMinutes(59).AddSeconds(59), 0);
                }
                // History must be set before UpdateGroups, which reads it. At first the whole day
                // is shown.
                logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
                UpdateGroups();
                // The inner try exists because FinishTime.Value or CancelTime.Value throw when
                // null. The catch then falls back to a range from the start day to the current
                // time tomorrow.
                try
                {
                    datePiker.Date = StartDay;
                    datePiker.MinimumDate = StartDay;
                    switch (CurrentPlan.State)
                    {
                        case (int)PlanStatus.Active:
                            // Active plans allow picking up to tomorrow's date.
                            datePiker.MaximumDate = DateTime.Now.Date.AddDays(1);
                            break;
                        case (int)PlanStatus.Completed:
                            datePiker.MaximumDate = CurrentPlan.FinishTime.Value.Date;
                            break;
                        case (int)PlanStatus.Cancelled:
                            datePiker.MaximumDate = CurrentPlan.CancelTime.Value.Date;
                            break;
                        default:
                            // The default case uses the current time, not midnight, as the upper
                            // bound.
                            datePiker.MaximumDate = DateTime.Now;
                            break;
                    }
                }
                catch
                {
                    datePiker.MinimumDate = StartDay;
                    datePiker.Date = StartDay;
                    datePiker.MaximumDate = DateTime.Now.AddDays(1);
                }

                this.lblPlanName.Text = CurrentPlan.Name;
                // The plan icon is shown only when the stored icon setting is not "no_icon.png".
                imgIconPlan.IsVisible = Settings.PlanTypeIcon != "no_icon.png";
                if (Settings.PlanTypeIcon != "no_icon.png") {
                    imgIconPlan.Source = ImageSource.FromFile(Settings.PlanTypeIcon);
                }

                // The binding context is set last, so any failure above leaves the page unbound.
                this.BindingContext = logHistoryViewModel;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// The btnPreviousDay.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void btnPreviousDay(object sender, EventArgs e)
        {
            DateTime Yesterday;
            // Steps back only while the shown date is above the picker's minimum.
            if (datePiker.Date > datePiker.MinimumDate.Date || datePiker.Date.Day > datePiker.MinimumDate.Date.Day)
            {
                Yesterday = datePiker.Date.AddDays(-1);
                datePiker.Date = Yesterday;
                // The search text is cleared. UpdateSearch is called without a group id, so the
                // filter goes back to all groups.
                SearchBar.Text = "";
                UpdateSearch(Yesterday);
            }
        }

        /// <summary>
        /// The btnNextDay.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void btnNextDay(object sender, EventArgs e)
        {
            DateTime tomorrow;
            // Steps forward only while the shown date is below the picker's maximum.
            if (datePiker.Date < datePiker.MaximumDate.Date || datePiker.Date.Day < datePiker.MaximumDate.Day)
            {
                tomorrow = datePiker.Date.AddDays(1);
                datePiker.Date = tomorrow;
                SearchBar.Text = "";
                UpdateSearch(tomorrow);
            }
        }

        /// <summary>
        /// The UpdateSearch.
        /// </summary>
        /// <param name="date">The date<see cref="DateTime"/>.</param>
        private async void UpdateSearch(DateTime date, int idGroup = 0)
        {
            // IsBusy stays true for the whole fetch and is reset in finally, even when the call
            // fails.
            IsBusy = true;
            try
            {
                if (TypePlanDetail == TypePlanDetail.InactivePlan)
                {
                    // The start is the date as passed, with any time part kept. The end is
                    // 23:59:59 of that same day.
                    logHistoryViewModel.History = await PlanServiceRequester.GetHistoryPlanById(IdPlan, date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);
                }
                else
                {
                    logHistoryViewModel.History = await PlanServiceRequester.GetHistoryActivatedPlanById(IdPlan, date, date.Date.AddHours(23).AddMinutes(59).AddSeconds(59), idGroup);
                }
                // Groups are rebuilt only for unfiltered fetches. A filtered fetch keeps the full
                // group list, so another group can still be picked.
                if (idGroup == 0)
                    UpdateGroups();
                logHistoryViewModel.HistoryToShow = logHistoryViewModel.History;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the group choices from the groups of the loaded history.
        /// </summary>
        private void UpdateGroups()
        {
            // Flattens every entry's GroupList and keeps one group per distinct Id and Name pair.
            // For example, entries with groups (1,"A"), (1,"A") and (2,"B") yield two choices, 1
            // and 2. The same Id with two different names yields two choices.
            var lstGroups = logHistoryViewModel.History.SelectMany(x => x.GroupList).GroupBy(x => new { x.Id, x.Name }).Select(x => x.FirstOrDefault());
            Groups = lstGroups.Select(g => new GroupViewModel()
            {
                Id = g.Id,
                GroupName = g.Name,
                IsSelected = false,
            }).ToList();
            // Adds the "all groups" choice with id 0. UpdateSearch treats 0 as no filter.
            Groups.Add(new GroupViewModel()
            {
                Id = 0,
                GroupName = AppResources.lblAllGroups,
            });
            // Sorting by Id puts the "all groups" entry first when real group ids are positive.
            Groups = Groups
                    .OrderBy(g => g.Id).ToList();

            // The view model gets the new list, so any picker bound to it is refreshed.
            logHistoryViewModel.Groups = Groups;
        }

        /// <summary>
        /// The OnSearch_Tapped.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        void OnSearch_Tapped(object sender, EventArgs e)
        {
            // Tapping the search icon shows or hides the search bar.
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        /// <summary>
        /// The ViewChat_Tapped.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        void ViewChat_Tapped(object sender, EventArgs e)
        {
            // Removes this page from the detail navigation stack, which reveals the page beneath
            // it.
            RootPage.Detail.Navigation.RemovePage(this);
        }

        /// <summary>
        /// The Plan_Tapped.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private async void Plan_Tapped(object sender, EventArgs e)
        {
            IsBusy = true;
            // Closes the flyout menu before the page is removed.
            RootPage.IsPresented = false;
            RootPage.Detail.Navigation.RemovePage(this);
        }

        private async void ViewDashboard_Tapped(object sender, EventArgs e)
        {
            // The menu is closed first, so it also closes on the early return below.
            RootPage.IsPresented = false;
            // A template plan has no activated plan to show; as on its own page, the tap only
            // closes the menu.
            if (TypePlanDetail == TypePlanDetail.InactivePlan)
                return;
            IsBusy = true;
            // The activated plan is fetched again to pass to the dashboard. This page is removed
            // from the stack before the dashboard is pushed.
            Plan = await PlanServiceRequester.GetActivePlanByIdAsync(IdPlan);
            RootPage.Detail.Navigation.RemovePage(this);
            await RootPage.Detail.Navigation.PushAsync(new DashboardPlanPage(Plan, TypePlanDetail));
            // IsBusy is cleared only after the push completes.
            IsBusy = false;
        }

        /// <summary>
        /// The ListHistory_ItemSelected.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="SelectedItemChangedEventArgs"/>.</param>
        void ListHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps a tapped row from staying highlighted. This raises
            // ItemSelected again with a null item, which only clears again.
            ListHistory.SelectedItem = null;
        }

        /// <summary>
        /// The GroupList_SelectedIndexChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        void GroupList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A null selection is ignored, so no fetch runs without a chosen group.
                if (logHistoryViewModel.SelectedGroup != null)
                {
                    IdGroup = logHistoryViewModel.SelectedGroup.Id;
                    // Refetches the picked day for the chosen group. Id 0 also rebuilds the group
                    // list.
                    UpdateSearch(datePiker.Date, IdGroup);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The datePiker_DateSelected.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="DateChangedEventArgs"/>.</param>
        void datePiker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Clears the search text whenever it is not already empty.
            SearchBar.Text = SearchBar.Text != string.Empty ? string.Empty : SearchBar.Text;
            // Refetches the newly picked date for all groups, because no group id is passed.
            UpdateSearch(datePiker.Date);
        }
    }
}
