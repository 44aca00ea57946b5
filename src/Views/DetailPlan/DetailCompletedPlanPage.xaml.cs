/*
 * Shows the tasks of one completed plan and lets the user narrow them down. The full task list is
 * kept in TaskToShow, while the page displays Plan.TasksToShow, and each filtering handler
 * rebuilds the displayed list from TaskToShow rather than from what is currently shown. The active
 * and inactive buttons choose which half of the tasks is listed. The five status filters narrow
 * the active half one at a time, tag taps narrow whichever half is chosen, and GetTagList rebuilds
 * the tag choices after a list change. Other taps push pages for a task, the documents, the
 * dashboard and the history onto the root page's detail navigation stack, and DoInitialize loads
 * data for the plan id given to the constructor.
 */
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.CustomControls;
using zenvevan.Views.Tasks.CompletedPlan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenvevan.Views.Plans;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.DetailPlan
{
    /// <summary>
    /// Task's visualization by Plan
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailCompletedPlanPage : BaseContentPage
    {
        #region Properties

        // MAIN PAGE REFERENCE
        MainPage RootPage => Application.Current.MainPage as MainPage;
        // Plan
        private int planIdValue;
        /// <summary>
        /// Id of the plan shown, passed on to ReloadData and to the task and history pages. The
        /// setter raises a property change only when the value differs.
        /// </summary>
        private int planId
        {
            get => planIdValue;
            set
            {
                if (planIdValue == value)
                    return;
                planIdValue = value;
                OnPropertyChanged();
            }
        }
        // Task to show
        private List<TaskViewModel> taskToShowValue;
        /// <summary>
        /// Every task of the plan, active and inactive. The handlers here read it and do not modify
        /// it, so it can always be used to rebuild the displayed list. The setter skips only when
        /// given the same list instance.
        /// </summary>
        private List<TaskViewModel> TaskToShow
        {
            get => taskToShowValue;
            set
            {
                if (Equals(taskToShowValue, value))
                    return;
                taskToShowValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used here only to check the network state before opening the history page.
        /// </summary>
        private Core.PlanServices planServices;

        // Plan
        private PlanViewModel planValue;
        /// <summary>
        /// Also the page's BindingContext. It holds the displayed task list, the tag list, and
        /// ShowStatusFiler, which tells whether the active list is chosen.
        /// </summary>
        public PlanViewModel Plan
        {
            get => planValue;
            set
            {
                if (Equals(planValue, value))
                    return;
                planValue = value;
                OnPropertyChanged();
            }
        }




        /// <summary>
        /// Read from the application resources in the constructor. p_LightGray marks the unselected
        /// list button, the five status colors restore the filter boxes, and selectedColor marks
        /// the chosen filter.
        /// </summary>
        private readonly Color p_LightGray;
        private Color overDueColor;
        private Color todoColor;
        private Color needAssistanceColor;
        private Color doneColor;
        private Color inProgressColor;
        private Color selectedColor;

        //Filters
        bool OverdueFilter = false;
        /// <summary>
        /// At most one flag is true, because each status handler clears them all before setting its
        /// own. A true flag makes the next tap on that same filter turn it off.
        /// </summary>
        bool NoStartedFilter = false;
        bool NeedAssitenceFilter = false;
        bool InProgressFilter = false;
        bool DoneFilter = false;
        #endregion Properties

        //Shows the description popup
        public void DescriptionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            PopupDescription.IsVisible = true;
        }

        #region Constructor
        public DetailCompletedPlanPage(int planId, string planName)
        {
            //Inicialize all components
            InitializeComponent();
            // Pages pushed from here show a back button with no title text.
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;

            //Set Color of filters
            p_LightGray = (Color)Application.Current.Resources[nameof(p_LightGray)];
            // Keys are looked up by name, so a missing key throws and a non-Color value fails the
            // cast.
            overDueColor = (Color)Application.Current.Resources["p_Red"];
            doneColor = (Color)Application.Current.Resources["p_Green"];
            needAssistanceColor = (Color)Application.Current.Resources["p_Orange"];
            inProgressColor = (Color)Application.Current.Resources["p_Yellow"];
            todoColor = (Color)Application.Current.Resources["p_Brown"];
            selectedColor = (Color)Application.Current.Resources["p_DarkBlue"];

            //Set the plan with the current plan
            this.planId = planId;
            // Only the name is set on Plan here, and because Plan is the BindingContext, later
            // changes to its properties are what the bindings show.
            Plan = new PlanViewModel { Name = planName };
            BindingContext = Plan;

            //Disable the active and inactive task buttons
            btnActiveTask.IsEnabled = false;
            // Both list buttons start disabled, so neither list handler can run until something
            // enables them.
            btnInactiveTask.IsEnabled = false;
        }

        #endregion Constructor

        #region Tasks Lists

        /// <summary>
        /// Shows only Inactive tasks and hides the status filter label. The false written to
        /// Plan.ShowStatusFiler is what TagFilter_Tapped later reads to know the inactive half is
        /// chosen. The status filter flags and box colors are left as they were.
        /// </summary>
        private void BtnInactiveTask_Clicked(object sender, EventArgs e)
        {
            try
            {

                ShowIndicator(true);

                // Sets backgrounds colors
                btnInactiveTask.BackgroundColor = Color.White;
                btnActiveTask.BackgroundColor = p_LightGray;


                // Filtering Inactive Task (completada)
                Plan.TasksToShow = TaskToShow.Where<TaskViewModel>((t) => t.State == (int)PlanTaskStatus.Inactive).ToList();


                //Hide Filter with Status
                Plan.ShowStatusFiler = false;
                lblStatusFilter.IsVisible = false;

                //Show the number of Inactive Tasks
                lblTotalTasks.Text = $"{Plan.TotalInActiveTasks} {AppResources.lblTasks}";

                //Get the tags list
                GetTagList();

                ShowIndicator(false);
            }
            catch
            {
                // Any exception, such as a null TaskToShow, hides the spinner and shows a generic
                // alert. The alert is not awaited.
                ShowIndicator(false);
                DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }

        }
        /// <summary>
        /// Mirror of the inactive handler: it lists every task whose state is not Inactive, shows
        /// the status filters, and sets ShowStatusFiler to true.
        /// </summary>
        private void BtnActiveTask_Clicked(object sender, EventArgs e)
        {
            try
            {

                ShowIndicator(true);

                // Sets backgrounds colors
                btnActiveTask.BackgroundColor = Color.White;
                btnInactiveTask.BackgroundColor = p_LightGray;


                // Filtering Active Task (not completada)
                Plan.TasksToShow = TaskToShow.Where<TaskViewModel>((t) => t.State != (int)PlanTaskStatus.Inactive).ToList();

                //Show the filters with Status
                Plan.ShowStatusFiler = true;
                lblStatusFilter.IsVisible = true;


                //Show the number of Active Tasks
                lblTotalTasks.Text = $"{Plan.TotalActiveTasks} {AppResources.lblTasks}";

                //Get the tags list
                GetTagList();
                ShowIndicator(false);

            }
            catch
            {
                ShowIndicator(false);
                DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);

            }
        }

        /// <summary>
        /// Collects the distinct tag names of the displayed tasks as unselected Tag objects sorted
        /// by name. For example, tasks tagged ["b","a"] and ["a"] give a, b. Because it builds new
        /// objects, any earlier tag selection is dropped.
        /// </summary>
        private void GetTagList()
        {
            Plan.Tags = Plan
                .TasksToShow
                .Select(t => t.Tags).SelectMany(l => l) //get the task's tags
                .Distinct() // get the tag name distinct
                .Select(t => new Tag { TagName = t, IsSelected = false }) //create a list of object
                .OrderBy(t => t.TagName) //order by name tag
                .ToList(); // cast the object to list
            // The tag filter label is shown only when at least one tag exists.
            lblTagsFilter.IsVisible = Plan.Tags.Count > 0;
        }
        #endregion Tasks Lists

        #region Tasks Filter
        /// <summary>
        /// Toggles the overdue filter. The first tap lists active overdue tasks and highlights its
        /// box, and a second tap returns to all active tasks. Tapping another filter in between
        /// switches directly to that one.
        /// </summary>
        private async void OverdueFilter_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);
            // Restoring all five box colors first leaves only the newly chosen box highlighted.
            ResetAllFilters();

            List<TaskViewModel> Filter;
            if (!OverdueFilter)
            {
                // Every status filter leaves out inactive tasks, so the filters only narrow the
                // active-task list.
                Filter = TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive && t.IsOverDue).ToList();
                ClearStatusFilterFlags();
                OverdueFilter = true;
                selectedBoxViewOverdue.BackgroundColor = selectedColor;
            }
            else
            {
                // Turning the filter off clears every flag, so the next tap applies it again.
                Filter = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            // Tag selection is not applied here; GetTagList then rebuilds the tags from the new
            // list.
            Plan.TasksToShow = Filter;

            //Get the tags list
            GetTagList();
            ShowIndicator(false);
        }

        /// <summary>
        /// Same toggle pattern as the overdue filter, using the state test below.
        /// </summary>
        private async void NoStartedFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();

            List<TaskViewModel> Filter;
            if (!NoStartedFilter)
            {
                // "Not started" means any state other than Inactive, InProgress or Terminada, so
                // states not named here also land in this list.
                Filter = TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive &&
                                                t.State != (int)PlanTaskStatus.InProgress &&
                                                t.State != TaskState.Terminada
                                                ).ToList();
                ClearStatusFilterFlags();
                NoStartedFilter = true;
                selectedBoxViewTodo.BackgroundColor = selectedColor;
            }
            else
            {
                Filter = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = Filter;
            //Get the tags list
            GetTagList();
            ShowIndicator(false);
        }

        /// <summary>
        /// Same toggle pattern, keeping active tasks whose NeedAssitence is set.
        /// </summary>
        private async void NeedAssistanceFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);

            ResetAllFilters();

            List<TaskViewModel> Filter;
            if (!NeedAssitenceFilter)
            {
                Filter = TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive && t.NeedAssitence).ToList();
                ClearStatusFilterFlags();
                NeedAssitenceFilter = true;
                selectedBoxViewNeedAssistance.BackgroundColor = selectedColor;
            }
            else
            {
                Filter = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = Filter;
            //Get the tags list
            GetTagList();
            ShowIndicator(false);
        }

        /// <summary>
        /// Same toggle pattern, keeping tasks in the InProgress state.
        /// </summary>
        private async void InProgressFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);

            ResetAllFilters();

            List<TaskViewModel> Filter;
            if (!InProgressFilter)
            {
                Filter = TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive &&
                                                t.State == (int)PlanTaskStatus.InProgress).ToList();
                ClearStatusFilterFlags();
                InProgressFilter = true;
                selectedBoxViewInProgress.BackgroundColor = selectedColor;
            }
            else
            {
                Filter = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = Filter;
            //Get the tags list
            GetTagList();
            ShowIndicator(false);
        }

        /// <summary>
        /// Same toggle pattern, keeping tasks whose state equals TaskState.Terminada.
        /// </summary>
        private async void DoneFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);

            ResetAllFilters();

            List<TaskViewModel> Filter;
            if (!DoneFilter)
            {
                Filter = TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive && 
                                                t.State == TaskState.Terminada).ToList();
                ClearStatusFilterFlags();
                DoneFilter = true;
                selectedBoxViewDone.BackgroundColor = selectedColor;
            }
            else
            {
                Filter = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = Filter;
            //Get the tags list
            GetTagList();
            ShowIndicator(false);
        }
        /// <summary>
        /// Changes only colors; the flags are reset separately by ClearStatusFilterFlags.
        /// </summary>
        private void ResetAllFilters()
        {
            selectedBoxViewOverdue.BackgroundColor = overDueColor;
            selectedBoxViewDone.BackgroundColor = doneColor;
            selectedBoxViewInProgress.BackgroundColor = inProgressColor;
            selectedBoxViewNeedAssistance.BackgroundColor = needAssistanceColor;
            selectedBoxViewTodo.BackgroundColor = todoColor;
        }
        #endregion

        /// <summary>
        /// The tapped Grid's BindingContext is the TaskViewModel for that row. The flyout is closed
        /// before pushing the task page. Plan.FinishTime.Value throws if FinishTime is null, and in
        /// that case the spinner stays visible.
        /// </summary>
        private async void ViewDetailTask_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);

            var selected = (TaskViewModel)((Grid)sender).BindingContext;
            var taskId = selected.Id;
            var taskName = selected.Name;

            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new CompletedPlanTaskPage(planId, taskId, taskName, Plan.FinishTime.Value));
            
            ShowIndicator(false);
        }

        /// <summary>
        /// Flips the tapped tag's selection, then shows tasks having any selected tag. For example,
        /// with a and c selected, a task tagged ["b","c"] is shown. The base list is the whole
        /// active or inactive half chosen by ShowStatusFiler, so an earlier status filter is not
        /// kept.
        /// </summary>
        private void TagFilter_Tapped(object sender, EventArgs e)
        {
            string tagName = ((Label)sender).Text;

            var selected = Plan.Tags.Where(t => t.TagName.Equals(tagName)).FirstOrDefault();
            // Removing and re-adding moves the tag to the end, which is why the list is sorted
            // again and a new list is assigned.
            Plan.Tags.Remove(selected);
            selected.IsSelected = !selected.IsSelected;
            Plan.Tags.Add(selected);
            Plan.Tags = Plan.Tags.OrderBy(t => t.TagName).ToList();

            if (Plan.Tags.Where(t => t.IsSelected).Count() > 0)
            {

                List<string> tagSelectedList = Plan.Tags.Where(t => t.IsSelected).Select(t => t.TagName).ToList();


                var src = Plan.ShowStatusFiler ?
                    TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive) :
                    TaskToShow.Where(t => t.State == (int)PlanTaskStatus.Inactive);

                Plan.TasksToShow = src.Where(t => t.Tags.Intersect(tagSelectedList).Any()).ToList();

            }
            else
            {
                // With no tag selected, the whole chosen half is shown again.
                Plan.TasksToShow = Plan.ShowStatusFiler ?
                    TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive).ToList() :
                    TaskToShow.Where(t => t.State == (int)PlanTaskStatus.Inactive).ToList();
            }

        }

        // Go to the Documents Page
        private async void ViewDocs_Tapped(object sender, System.EventArgs e)
        {
            // The documents page gets ActivatedFromId through Settings rather than its
            // constructor, so the value must be stored before the push.
            Settings.IdPlanForDocs = Plan.ActivatedFromId;
            await RootPage.Detail.Navigation.PushAsync(new Documents.DocumentListPage { Title = Plan.Name });
        }

        private async void ViewDashboard_TappedAsync(object sender, System.EventArgs e)
        {
            RootPage.IsPresented = false;
            // The dashboard receives the whole Plan together with the completed-plan detail type.
            await RootPage.Detail.Navigation.PushAsync(new DashboardPlanPage(Plan, TypePlanDetail.CompletedPlan));
        }

        // Go the history page
        private async void ViewHistory_TappedAsync(object sender, EventArgs e)
        {
            // When offline, an error popup is shown and the history page is not opened.
            if (!planServices.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;   
            }
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new HistoryPlanPage(planId, TypePlanDetail.CompletedPlan));
        }

        /// <summary>
        /// Called before a handler sets its own flag, and on turning a filter off.
        /// </summary>
        private void ClearStatusFilterFlags()
        {
            OverdueFilter = false;
            NoStartedFilter = false;
            NeedAssitenceFilter = false;
            InProgressFilter = false;
            DoneFilter = false;
        }

        /// <summary>
        /// The baseline list that the status filters fall back to: all tasks that are not
        /// Inactive.
        /// </summary>
        private List<TaskViewModel> GetTaskViewModels()
        {
            return TaskToShow.Where(t => t.State != (int)PlanTaskStatus.Inactive).ToList();
        }
        /// <summary>
        /// Shows or hides the spinner and its layout together.
        /// </summary>
        private void ShowIndicator(bool show)
        {
            activityIndicator.IsRunning = show;
            activityIndicatorLayout.IsVisible = show;
        }
        /// <summary>
        /// Loads the data with the id stored by the constructor.
        /// </summary>
        protected override async Task DoInitialize()
        {
            await ReloadData(planId);
        }
    }
}
