/*
 * Drives the user's home screen. It shows active plans with their tasks grouped per plan, plus a
 * text search, a status filter and counts per status. Init and Refresh fetch the plans once into
 * originalListOfPlans. Search and FilterByStatus never refetch; they rerun DoFilter over that
 * cached list using the current SearchText and SelectedFilter. DoFilter builds a FilterResult of
 * matching groups and counts, and BindFilterResult copies it onto the bound properties. The
 * commands share one CanExecute rule that blocks them while IsBusy or IsRefreshing, and the catch
 * blocks route failures to OnError, which clears both flags and sets a generic error message.
 */
using zenvevan.Core;
using zenvevan.Models;
using zenvevan.ViewModels.Base;
using zenvevan.Views.UserProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using zenvevan.Core.Extensions;
using MvvmHelpers;
using XFExpandableListView.Abstractions;
using XFExpandableListView.Models;

namespace zenvevan.ViewModels
{
    public class UserHomeViewModel : ViewModelBase
    {
        private readonly PlanServices planServices;

        public UserHomeViewModel(PlanServices planServices, INavigation navigation)
        {
            // Set before anything else so that every resource string read later comes from the
            // culture stored in settings, including TotalTasksString and the OnError message.
            Resources.AppResources.Culture = Core.Helpers.Settings.CultureInfo;

            this.planServices = planServices;
            this.navigation = navigation;

            // Toggles the plan's own IsExpanded, not the group's. DoFilter copies plan.IsExpanded
            // into each group it builds, so the new state carries into every later search or
            // filter rebuild.
            TogglePlanCommand = new Command<PlanGroup>((planGroup) => 
                planGroup.Plan.IsExpanded = !planGroup.Plan.IsExpanded, CanExecute);
            SearchCommand = new Command(async () => await Search(), CanExecute);
            FilterByStatusCommand = new Command<PlanTaskStatusColor>(async (args) => await FilterByStatus(args), CanExecute);
            GoToTaskCommand = new Command(async (args) => await GoToTask(args), CanExecute);

            ToggleSearchCommand = new Command(ToggleSearch, CanExecute);
            GoToProfileCommand = new Command(GoToProfile, CanExecute);
            GoToNotificationsCommand = new Command(GoToNotifications, CanExecute);
            // This command has no CanExecute, so dismissing the error is not blocked by IsBusy or
            // IsRefreshing.
            CloseErrorCommand = new Command(() => { ErrMessage = string.Empty; });
            RefreshCommand = new Command(async () => await Refresh(), CanExecute);
        }

        #region COMMANDS
        public ICommand TogglePlanCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand FilterByStatusCommand { get; }
        public ICommand ToggleSearchCommand { get; }
        public ICommand GoToProfileCommand { get; }
        public ICommand GoToNotificationsCommand { get; }
        public ICommand CloseErrorCommand { get; }
        public ICommand GoToTaskCommand { get; }
        public ICommand RefreshCommand { get; }

        #region METHODS
        private async Task Refresh()
        {
            try
            {
                // IsRefreshing is cleared first, so the refresh state gives way to IsBusy while
                // the plans reload.
                IsRefreshing = false;
                IsBusy = true;

                await LoadPlansAsync();

                IsBusy = false;
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }
        private async Task GoToTask(object args)
        {
            // IsBusy is set before the try; if the cast or the lookup throws, OnError clears it.
            IsBusy = true;

            try
            {
                var task = (TaskViewModel)args;
                // Single finds the cached plan that owns this task Id. It throws, and so lands in
                // OnError, when no plan or more than one plan contains that Id. It needs
                // originalListOfPlans loaded by Init or Refresh.
                var zenvevanServices = originalListOfPlans.Single(x => x.Tasks.Any(y => y.Id == task.Id));

                // The owning plan's icon is stored in shared settings before the task page is
                // pushed.
                Core.Helpers.Settings.PlanTypeIcon = zenvevanServices.Icon;

                await navigation.PushAsync(new UserActiveTask(task.Id, zenvevanServices.Id, task.Name));
                // IsBusy stays true until PushAsync completes.
                IsBusy = false;
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }
        /// <summary>
        /// Reruns the filter over the cached plans with the current SearchText; nothing is fetched
        /// and IsBusy is not touched.
        /// </summary>
        private async Task Search()
        {
            try
            {
                var result = await DoFilter();
                BindFilterResult(result);
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }
        private async Task FilterByStatus(PlanTaskStatusColor? planTaskStatusColor)
        {
            // As in Init and Refresh, an exception goes to OnError, which clears IsBusy.
            try
            {
                IsBusy = true;

                // Tapping the active filter again clears it. If Overdue is selected and Overdue is
                // tapped, the filter becomes null and all statuses show; if InProgress is tapped
                // instead, it replaces Overdue.
                this.SelectedFilter = SelectedFilter == planTaskStatusColor ? null : planTaskStatusColor;
                var result = await DoFilter();
                BindFilterResult(result);

                IsBusy = false;
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        private void ToggleSearch()
        {
            SearchIsVisible = !SearchIsVisible;
        }

        private void GoToProfile()
        {
            // The casts throw unless MainPage is a UserMainPage whose Master is a UserMenuPage;
            // OnError then shows the generic message.
            try
            {
                ((UserMenuPage)((UserMainPage)Application.Current.MainPage).Master).NavitageTo(MenuItemType.Profile);
            }
            catch (Exception e)
            {
                OnError(e);
            }

        }
        private void GoToNotifications()
        {
            try
            {
                ((UserMenuPage)((UserMainPage)Application.Current.MainPage).Master).NavitageTo(MenuItemType.NotificationInbox);
            }
            catch (Exception e)
            {
                OnError(e);
            }

        }
        /// <summary>
        /// Public entry point for the first load; it follows the same sequence as Refresh but
        /// leaves IsRefreshing untouched.
        /// </summary>
        public async Task Init()
        {
            try
            {
                IsBusy = true;

                await DoLoadPlans();

                IsBusy = false;
            }
            catch (Exception e)
            {
                OnError(e);
            }

        }
        /// <summary>
        /// The overloads let one rule serve every command. The parameterless one fits
        /// Command(Action, Func&lt;bool&gt;). The object one fits Command(Action&lt;object&gt;,
        /// Func&lt;object, bool&gt;) and, through parameter contravariance,
        /// Command&lt;PlanGroup&gt;. The enum overload exists because contravariance does not apply
        /// to a value-type parameter such as PlanTaskStatusColor.
        /// </summary>
        private bool CanExecute() => CanExecute(null);
        private bool CanExecute(object arg) => !IsRefreshing && !IsBusy;
        private bool CanExecute(PlanTaskStatusColor arg) => CanExecute(null);
        #endregion
        #endregion

        #region PROPERTIES
        private readonly INavigation navigation;
        /// <summary>
        /// Unfiltered cache from the last load. DoFilter always works from it, so clearing the
        /// search or the filter restores tasks without refetching. It is null until the first load
        /// completes.
        /// </summary>
        private List<UserPlanViewModel> originalListOfPlans;

        private PlanTaskStatusColor? selectedFilter;
        public PlanTaskStatusColor? SelectedFilter
        {
            get { return selectedFilter; }
            set
            {
                // Equals boxes the nullable values; null to null returns early.
                if (Equals(selectedFilter, value))
                    return;
                selectedFilter = value;

                OnPropertyChanged(nameof(SelectedFilter));
                this.RaisePropertyChanged(() => SelectedFilter);
            }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;
                searchText = value;

                OnPropertyChanged(nameof(SearchText));
                this.RaisePropertyChanged(() => SearchText);
            }
        }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                if (isRefreshing == value)
                    return;
                isRefreshing = value;

                OnPropertyChanged(nameof(IsRefreshing));
                this.RaisePropertyChanged(() => IsRefreshing);
            }
        }

        private bool searchIsVisible;
        public bool SearchIsVisible
        {
            get { return searchIsVisible; }
            set
            {
                if (searchIsVisible == value)
                    return;
                searchIsVisible = value;

                OnPropertyChanged(nameof(SearchIsVisible));
                this.RaisePropertyChanged(() => SearchIsVisible);
            }
        }

        private PlanGroupList listOfPlans;
        public PlanGroupList ListOfPlans
        {
            get { return listOfPlans; }
            set
            {
                if (Equals(listOfPlans, value))
                    return;
                listOfPlans = value;

                OnPropertyChanged(nameof(ListOfPlans));
                this.RaisePropertyChanged(() => ListOfPlans);
                // The count properties are announced here too, but BindFilterResult sets them
                // right after ListOfPlans, and each count setter also raises its own notification.
                this.RaisePropertyChanged(() => DoneTasks);
                this.RaisePropertyChanged(() => TotalTasksString);
                this.RaisePropertyChanged(() => OverdueTasks);
                this.RaisePropertyChanged(() => NeedAssistanceTasks);
                this.RaisePropertyChanged(() => InProgressTasks);
                this.RaisePropertyChanged(() => ToDoTasks);
            }
        }

        /// <summary>
        /// TotalTasks counts every task of every cached plan before search and status filter are
        /// applied, so this header does not shrink while filtering.
        /// </summary>
        public string TotalTasksString => $"{Resources.AppResources.MyTasks} ({TotalTasks})";

        private int totalTasks;
        public int TotalTasks
        {
            get { return totalTasks; }
            set
            {
                if (totalTasks == value)
                    return;
                totalTasks = value;

                // TotalTasksString is computed from TotalTasks, so it must be raised whenever
                // TotalTasks changes.
                OnPropertyChanged(nameof(TotalTasksString));
                OnPropertyChanged(nameof(TotalTasks));
            }
        }

        private int overdueTasks;
        public int OverdueTasks
        {
            get { return overdueTasks; }
            set
            {
                if (overdueTasks == value)
                    return;

                overdueTasks = value;
                OnPropertyChanged(nameof(OverdueTasks));
            }
        }

        private int needAssitenceTasks;
        public int NeedAssistanceTasks
        {
            get { return needAssitenceTasks; }
            set
            {
                if (needAssitenceTasks == value)
                    return;

                needAssitenceTasks = value;
                OnPropertyChanged(nameof(NeedAssistanceTasks));
            }
        }

        private int inProgressTasks;
        public int InProgressTasks
        {
            get { return inProgressTasks; }
            set
            {
                if (inProgressTasks == value)
                    return;

                inProgressTasks = value;
                OnPropertyChanged(nameof(InProgressTasks));
            }
        }

        private int doneTasks;
        public int DoneTasks
        {
            get { return doneTasks; }
            set
            {
                if (doneTasks == value)
                    return;

                doneTasks = value;
                OnPropertyChanged(nameof(DoneTasks));
            }
        }

        private int toDoTasks;
        public int ToDoTasks
        {
            get { return toDoTasks; }
            set
            {
                if (toDoTasks == value)
                    return;

                toDoTasks = value;
                OnPropertyChanged(nameof(ToDoTasks));
            }
        }

        private async Task LoadPlansAsync()
        {
            await DoLoadPlans();
        }

        /// <summary>
        /// The exception is not read. Whatever failed, ErrMessage gets the same generic text and
        /// keeps it until CloseErrorCommand clears it.
        /// </summary>
        public void OnError(Exception exception)
        {
            IsBusy = false;
            IsRefreshing = false;
            ErrMessage = Resources.AppResources.MessageGenericError;
        }

        private void BindFilterResult(FilterResult filterResult)
        {
            // Each DoFilter pass creates a new collection, so the reference Equals check in the
            // setter never skips it and the list view rebinds.
            ListOfPlans = filterResult.PlanGroupList;
            TotalTasks = filterResult.TotalTasks;
            OverdueTasks = filterResult.TotalOverdue;
            DoneTasks = filterResult.TotalDone;
            InProgressTasks = filterResult.TotalInProgress;
            NeedAssistanceTasks = filterResult.TotalNeedAssistance;
            ToDoTasks = filterResult.TotalNotStarted;
        }

        #endregion

        private async Task DoLoadPlans()
        {
            // Fetches by the user id in settings and replaces the cache. If the call throws, the
            // assignment does not happen, the previously bound list stays, and the caller's catch
            // runs OnError.
            originalListOfPlans = await planServices.GetActivePlansByUserIdAsync(Core.Helpers.Settings.IdUser);
            var result = await DoFilter();
            BindFilterResult(result);
        }

        /// <summary>
        /// Runs synchronously and returns its result as an already completed Task.
        /// </summary>
        private Task<FilterResult> DoFilter()
        {
            var result = new FilterResult();

            // Requires originalListOfPlans to be loaded; before the first load this loop throws
            // and the caller's OnError runs.
            foreach (var plan in originalListOfPlans)
            {
                var tasks = new List<TaskViewModel>();

                foreach (var task in plan.Tasks)
                {
                    // Counted before the search test, so TotalTasks includes tasks hidden by the
                    // search. The per-status counts in ProcessTask include only tasks that match
                    // it.
                    result.TotalTasks++;

                    // Blank or whitespace SearchText matches every task; otherwise the name must
                    // contain the text, compared ignoring case.
                    if (string.IsNullOrWhiteSpace(SearchText))
                        ProcessTask(task, tasks, result);
                    else if (task.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        ProcessTask(task, tasks, result);

                }

                // Plans without any matching task are omitted, so an empty result gives an empty
                // list rather than empty groups.
                if (tasks.Count > 0)
                    result.PlanGroupList.Add(new PlanGroup(plan, tasks, plan.IsExpanded));
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Counts a task under every status it has, and the counts ignore SelectedFilter, so each
        /// badge shows its total for the current search. The task is listed once if any of its
        /// statuses matches the filter, and always when the filter is null. Example: a task that
        /// needs assistance, is overdue and is in progress adds 1 to each of those three counts;
        /// with SelectedFilter Overdue it is listed once.
        /// </summary>
        private void ProcessTask(TaskViewModel taskViewModel, List<TaskViewModel> tasks, FilterResult filterResult)
        {
            bool addToList = false;

            if (taskViewModel.NeedAssitence)
            {
                filterResult.TotalNeedAssistance++;
                if (SelectedFilter == null || SelectedFilter == PlanTaskStatusColor.RequireAssitence)
                    addToList = true;
            }

            if (taskViewModel.IsOverDue)
            {
                filterResult.TotalOverdue++;
                if (SelectedFilter == null || SelectedFilter == PlanTaskStatusColor.Overdue)
                    addToList = true;
            }

            if (taskViewModel.State == (int)PlanTaskState.InProgress)
            {
                filterResult.TotalInProgress++;
                if (SelectedFilter == null || SelectedFilter == PlanTaskStatusColor.InProgress)
                    addToList = true;
            }

            if (taskViewModel.State == (int)PlanTaskState.Completed)
            {
                filterResult.TotalDone++;
                if (SelectedFilter == null || SelectedFilter == PlanTaskStatusColor.Completed)
                    addToList = true;
            }

            // NotStarted and Active are counted together, and the Active filter shows both.
            if (taskViewModel.State == (int)PlanTaskState.NotStarted || taskViewModel.State == (int)PlanTaskState.Active)
            {
                filterResult.TotalNotStarted++;
                if (SelectedFilter == null || SelectedFilter == PlanTaskStatusColor.Active)
                    addToList = true;
            }

            if (addToList)
                tasks.Add(taskViewModel);
        }
    }

    #region CLASSES 
    /// <summary>
    /// Expandable group for one plan; each new instance gets a fresh Guid as its id.
    /// </summary>
    public class PlanGroup : ExpandableGroup<TaskViewModel>
    {
        public UserPlanViewModel Plan { get; }
        public PlanGroup(UserPlanViewModel plan, List<TaskViewModel> tasks, bool isExpanded = true) : base(Guid.NewGuid(), tasks)
        {
            Plan = plan;
            IsExpanded = isExpanded;
        }
        public PlanGroup(UserPlanViewModel plan, bool isExpanded = true) : base(Guid.NewGuid())
        {
            Plan = plan;
            IsExpanded = isExpanded;
        }

        /// <summary>
        /// The copy keeps Plan and Id but holds no tasks. It takes the constructor's default
        /// IsExpanded of true, not this group's state.
        /// </summary>
        public override IExpandableGroup NewInstance()
        {
            return new PlanGroup(Plan)
            {
                Id = Id
            };
        }
    }

    public class PlanGroupList : ObservableRangeCollection<PlanGroup>
    {
        /// <summary>
        /// Sums the tasks held by the groups, meaning what remains after search and filter. This
        /// can be less than FilterResult.TotalTasks.
        /// </summary>
        public int TotalTasks {
            get
            {
                return this.Sum(x => x.Count);
            }
        }
    }

    /// <summary>
    /// Result of one DoFilter pass: the groups to show plus counts. The counts start at zero and
    /// are incremented in DoFilter and ProcessTask.
    /// </summary>
    public class FilterResult {
        public FilterResult() {
            PlanGroupList = new PlanGroupList();
        }
        public PlanGroupList PlanGroupList { get; }
        public int TotalOverdue { get; set; }
        public int TotalInProgress { get; set; }
        public int TotalDone { get; set; }
        public int TotalNotStarted { get; set; }
        public int TotalNeedAssistance { get; set; }
        public int TotalTasks { get; set; }
    }
    #endregion
}
