/*
 * Shows one cancelled plan and its tasks, split into two tabs: tasks with State 1 in one, every
 * other task in the other. The full list sits in TaskToShow, and each tab button, status filter
 * and tag filter builds a new subset from it into Plan.TasksToShow. GetTagList then rebuilds the
 * tag chips from that subset. Plan.ShowStatusFiler records which tab is open, and the five status
 * flags record which status filter is applied. Other taps push the task detail, documents,
 * dashboard or history page onto the main page's Detail navigation stack.
 */
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.Documents;
using zenvevan.Views.Plans;
using zenvevan.Views.Tasks.CompletedPlan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.DetailPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailCancelledPlanPage : BaseContentPage
    {
        /// <summary>
        /// Kept from the constructor and reused to load the plan and to open the task detail and
        /// history pages.
        /// </summary>
        private int planId;
        /// <summary>
        /// Source list for every filter; the handlers only read it and always assign freshly built
        /// lists to Plan.TasksToShow.
        /// </summary>
        private List<TaskViewModel> taskToShow;
        private readonly PlanServices planServices;
        private PlanViewModel plan;
        private bool OverdueFilter;
        private bool NoStartedFilter;
        private bool NeedAssitenceFilter;
        private bool InProgressFilter;
        private bool DoneFilter;
        /// <summary>
        /// Read from application resources in the constructor; ResetAllFilters puts the status
        /// boxes back to these colors, and selectedColor marks the applied filter.
        /// </summary>
        private readonly Color p_LightGray;
        private Color overDueColor;
        private Color todoColor;
        private Color needAssistanceColor;
        private Color doneColor;
        private Color inProgressColor;
        private Color selectedColor;

        public void DescriptionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            PopupDescription.IsVisible = true;
        }

        /// <summary>
        /// The navigation handlers close this page's side menu through IsPresented and push onto
        /// its Detail stack.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        private List<TaskViewModel> TaskToShow
        {
            get => taskToShow;
            set
            {
                // List Equals is reference equality, so assigning a new list with the same items
                // still raises the change notification.
                if (Equals(taskToShow, value))
                    return;
                taskToShow = value;
                OnPropertyChanged("TaskToShow");
            }
        }

        public PlanViewModel Plan
        {
            get => plan;
            set
            {
                if (Equals(plan, value))
                    return;
                plan = value;
                OnPropertyChanged("Plan");
            }
        }

        public DetailCancelledPlanPage(int planId, string planName)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(slyTags, CreateTagTemplate());
            // Each task card is built with this page and the list view passed in as parentValues.
            lvwTasks.ItemTemplate = new DataTemplate(new TaskCardTemplate { root = this, parentValues = new object[] { lvwTasks, this } }.LoadDataTemplate);
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;

            p_LightGray = (Color)Application.Current.Resources["p_LightGray"];
            overDueColor = (Color)Application.Current.Resources["p_Red"];
            doneColor = (Color)Application.Current.Resources["p_Green"];
            needAssistanceColor = (Color)Application.Current.Resources["p_Orange"];
            inProgressColor = (Color)Application.Current.Resources["p_Yellow"];
            todoColor = (Color)Application.Current.Resources["p_Brown"];
            selectedColor = (Color)Application.Current.Resources["p_DarkBlue"];

            this.planId = planId;
            planServices = new PlanServices();

            // Plan starts empty with only the name, so the bound title can show before the plan is
            // loaded by id.
            Plan = new PlanViewModel();
            Plan.Name = planName;

            BindingContext = Plan;
            // Both tab buttons start disabled, so the tab handlers cannot run against this empty
            // Plan.
            btnActiveTask.IsEnabled = false;
            btnInactiveTask.IsEnabled = false;
        }

        protected override async Task DoInitialize()
        {
            // Loads the plan using the id stored by the constructor.
            await LoadPlan(this.planId);
        }

        private void BtnInactiveTask_Clicked(object sender, EventArgs e)
        {
            try
            {
                ShowIndicator(true);
                btnInactiveTask.BackgroundColor = Color.White;
                btnActiveTask.BackgroundColor = p_LightGray;
                // Inactive tab: keeps only State 1 tasks, so states [1,2,3,1] give two tasks. The
                // status filter row is hidden because those filters work only on non-State-1
                // tasks.
                Plan.TasksToShow = new List<TaskViewModel>(TaskToShow.Where(t => t.State == 1));
                lblStatusFilter.IsVisible = false;
                Plan.ShowStatusFiler = false;
                // The count comes from Plan.TotalInActiveTasks, not from the size of the filtered
                // list.
                lblTotalTasks.Text = $"{Plan.TotalInActiveTasks} {AppResources.lblTasks}";
                // Runs after TasksToShow is assigned, because the tag chips are derived from the
                // tasks on display.
                GetTagList();
                ShowIndicator(false);
            }
            catch
            {
                ShowIndicator(false);
                DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        private void BtnActiveTask_Clicked(object sender, EventArgs e)
        {
            try
            {
                ShowIndicator(true);
                btnActiveTask.BackgroundColor = Color.White;
                btnInactiveTask.BackgroundColor = p_LightGray;
                // Active tab: the complement of the inactive tab, keeping every task whose State
                // is not 1.
                Plan.TasksToShow = new List<TaskViewModel>(TaskToShow.Where(t => t.State != 1));
                lblStatusFilter.IsVisible = true;
                Plan.ShowStatusFiler = true;
                lblTotalTasks.Text = $"{Plan.TotalActiveTasks} {AppResources.lblTasks}";
                GetTagList();
                ShowIndicator(false);
            }
            catch
            {
                ShowIndicator(false);
                DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        private void GetTagList()
        {
            try
            {
                // Flattens the tags of the displayed tasks, removes duplicates, wraps each one as
                // an unselected Tag and sorts by name. For example, tags [b,a] and [a] give chips
                // a, b. Any earlier tag selection is lost.
                Plan.Tags = Plan.TasksToShow.Select(t => t.Tags).SelectMany(l => l).Distinct().Select(t => new Tag() { TagName = t, IsSelected = false }).OrderBy(t => t.TagName).ToList();
                // The tag filter label is hidden when the displayed tasks carry no tags.
                lblTagsFilter.IsVisible = Plan.Tags.Count != 0;
            }
            catch (Exception)
            {
                ShowIndicator(false);
                DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        private async void OverdueFilter_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);
            // Restores every status box to its own color first, so only the filter chosen on this
            // tap ends up highlighted.
            ResetAllFilters();

            List<TaskViewModel> taskFilter;
            // Tapping the active filter again clears it. Every tap first clears all highlights,
            // and since ClearStatusFilterFlags resets every flag, only one status filter is ever on at a time.
            if (!OverdueFilter)
            {
                // Overdue tasks are taken from the active tab only.
                taskFilter = new List<TaskViewModel>(TaskToShow.Where(t => t.State != 1 && t.IsOverDue));
                ClearStatusFilterFlags();
                OverdueFilter = true;
                selectedBoxViewOverdue.BackgroundColor = selectedColor;
            }
            else
            {
                // Restores the whole active tab.
                taskFilter = this.GetTaskViewModels();
                ClearStatusFilterFlags();
            }
            Plan.TasksToShow = taskFilter;
            GetTagList();
            // Keeps the indicator on for 1.5 seconds; the in-progress and done handlers hide it at
            // once.
            await Task.Delay(1500);
            ShowIndicator(false);
        }

        private async void NoStartedFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();

            List<TaskViewModel> taskFilter;
            if (!NoStartedFilter)
            {
                // Keeps active-tab tasks whose State is neither 3 nor 4, so states 2, 3, 4, 5
                // leave 2 and 5.
                taskFilter = new List<TaskViewModel>(TaskToShow.Where(t => t.State != 1).Where(t => t.State != 3).Where(t => t.State != 4));
                ClearStatusFilterFlags();
                NoStartedFilter = true;
                this.selectedBoxViewTodo.BackgroundColor = selectedColor;
            }
            else
            {
                taskFilter = this.GetTaskViewModels();
                ClearStatusFilterFlags();
            }
            Plan.TasksToShow = taskFilter;
            GetTagList();
            await Task.Delay(1500);
            ShowIndicator(false);
        }

        private async void NeedAssistanceFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();

            List<TaskViewModel> taskFilter;
            if (!NeedAssitenceFilter)
            {
                // Keeps active-tab tasks that have the NeedAssitence flag set.
                taskFilter = new List<TaskViewModel>(TaskToShow.Where(t => t.State != 1 && t.NeedAssitence));
                ClearStatusFilterFlags();
                NeedAssitenceFilter = true;
                this.selectedBoxViewNeedAssistance.BackgroundColor = selectedColor;
            }
            else
            {
                taskFilter = this.GetTaskViewModels();
                ClearStatusFilterFlags();
            }
            Plan.TasksToShow = taskFilter;
            GetTagList();
            await Task.Delay(1500);
            ShowIndicator(false);
        }

        private async void InProgressFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();

            List<TaskViewModel> taskFilter;
            if (!InProgressFilter)
            {
                // Keeps only tasks with State 3.
                taskFilter = new List<TaskViewModel>(TaskToShow.Where(t => t.State != 1).Where(t => t.State == 3));
                ClearStatusFilterFlags();
                InProgressFilter = true;
                this.selectedBoxViewInProgress.BackgroundColor = selectedColor;
            }
            else
            {
                taskFilter = this.GetTaskViewModels();
                ClearStatusFilterFlags();
            }
            Plan.TasksToShow = taskFilter;
            GetTagList();
            ShowIndicator(false);
        }

        private async void DoneFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();

            List<TaskViewModel> taskFilter;
            if (!DoneFilter)
            {
                // Keeps only tasks with State 4.
                taskFilter = new List<TaskViewModel>(TaskToShow.Where(t => t.State != 1).Where(t => t.State == 4));
                ClearStatusFilterFlags();
                DoneFilter = true;
                this.selectedBoxViewDone.BackgroundColor = selectedColor;
            }
            else
            {
                taskFilter = this.GetTaskViewModels();
                ClearStatusFilterFlags();
            }
            Plan.TasksToShow = taskFilter;
            GetTagList();
            ShowIndicator(false);
        }

        /// <summary>
        /// Changes colors only; the filter flags are reset separately by ClearStatusFilterFlags.
        /// </summary>
        private void ResetAllFilters()
        {
            this.selectedBoxViewOverdue.BackgroundColor = overDueColor;
            this.selectedBoxViewDone.BackgroundColor = doneColor;
            this.selectedBoxViewInProgress.BackgroundColor = inProgressColor;
            this.selectedBoxViewNeedAssistance.BackgroundColor = needAssistanceColor;
            this.selectedBoxViewTodo.BackgroundColor = todoColor;
        }

        private async void ViewDetailTask_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);
            // The sender is a task card's Grid, whose BindingContext is the TaskViewModel for that
            // card.
            int taskId = ((TaskViewModel)((Grid)sender).BindingContext).Id;
            string taskName = ((TaskViewModel)((Grid)sender).BindingContext).Name;

            RootPage.IsPresented = false;
            // Needs Plan.CancelTime to have a value, because .Value is read here and passed to the
            // task page.
            await RootPage.Detail.Navigation.PushAsync(new CompletedPlanTaskPage(planId, taskId, taskName, Plan.CancelTime.Value));
            ShowIndicator(false);
        }

        private void TagFilter_Tapped(object sender, EventArgs e)
        {
            string tagName = ((Label)sender).Text;
            // Finds the tapped tag by the label's text.
            Tag tagChanged = Plan.Tags.Where(t => t.TagName.Equals(tagName)).FirstOrDefault();
            // Removing and re-adding the tag moves it to the end; the OrderBy below restores name
            // order and assigns a new list to Plan.Tags.
            Plan.Tags.Remove(tagChanged);
            tagChanged.IsSelected = !tagChanged.IsSelected;
            Plan.Tags.Add(tagChanged);
            Plan.Tags = Plan.Tags.OrderBy(t => t.TagName).ToList();
            // When any tag is selected, a task stays if it shares at least one tag with the
            // selection. With [a,c] selected, a task tagged [b,c] is kept.
            if (Plan.Tags.Where(t => t.IsSelected).Count() > 0)
            {
                List<string> tagSelectedList = Plan.Tags.Where(t => t.IsSelected).Select(t => t.TagName).ToList();

                // Starts from the whole current tab in TaskToShow, so an applied status filter
                // does not narrow the tag result.
                var tasks = Plan.ShowStatusFiler ? TaskToShow.Where(t => t.State != 1) : TaskToShow.Where(t => t.State == 1);
                Plan.TasksToShow = tasks.Where(t => t.Tags.Intersect(tagSelectedList).Any()).ToList();
            }
            else
            {
                // With no tag selected, the whole current tab is shown again.
                Plan.TasksToShow = Plan.ShowStatusFiler ? TaskToShow.Where(t => t.State != 1).ToList() : TaskToShow.Where(t => t.State == 1).ToList();
            }
        }

        private async void ViewDocs_Tapped(object sender, EventArgs e)
        {
            // Stores the plan's ActivatedFromId, not planId, in Settings before the document list
            // opens.
            Settings.IdPlanForDocs = Plan.ActivatedFromId;
            await RootPage.Detail.Navigation.PushAsync(new DocumentListPage()
            {
                Title = this.Plan.Name,
            });
        }

        private async void ViewDashboard_TappedAsync(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new DashboardPlanPage(Plan, TypePlanDetail.CancelledPlan));
        }

        private async void ViewHistory_TappedAsync(object sender, EventArgs e)
        {
            // History needs a network connection; when offline, an error popup is shown and
            // nothing is pushed.
            if(!planServices.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;
            }
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new HistoryPlanPage(planId, TypePlanDetail.CancelledPlan));
        }

        private void ClearStatusFilterFlags()
        {
            OverdueFilter = false;
            NoStartedFilter = false;
            NeedAssitenceFilter = false;
            InProgressFilter = false;
            DoneFilter = false;
        }

        private List<TaskViewModel> GetTaskViewModels()
        {
            // The full active tab, used by the status filters when they are turned off.
            return this.TaskToShow.AsEnumerable().Where(t => t.State != 1).ToList();
        }

        private void ShowIndicator(bool show)
        {
            // Toggles both the spinner and its container, so the overlay shows and hides along
            // with it.
            activityIndicator.IsRunning = show;
            activityIndicatorLayout.IsVisible = show;
        }
    }
}
