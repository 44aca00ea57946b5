/*
 * Code-behind for a plan detail page that loads a plan's tasks through PlanServices, lists them in
 * an active or an inactive tab, lets the user narrow the active list by status, and can complete
 * or cancel the plan. Each load stores the fetched tasks in TaskToShow and copies a subset into
 * Plan.TasksToShow, which is the list on screen. Every status filter rebuilds that subset from
 * TaskToShow, so filters replace one another rather than stack. After each change to the visible
 * list, GetTagList rebuilds the tag choices from it. Completing or cancelling sets a flag that the
 * result popup's close action reads to leave the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using Task = System.Threading.Tasks.Task;

namespace zenvevan.Views.DetailPlan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailActivePlanPage
    {
        /// <summary>
        /// Set when CompletePlan succeeds or the service reports its own error message;
        /// PopupError.PostCloseAction reads it to pop the page once the result popup closes.
        /// </summary>
        private bool completedPlan;
        /// <summary>
        /// Set in the same two cases as completedPlan, but for CancelPlan, and read by the same
        /// close action.
        /// </summary>
        private bool canceledPlan;
        private int planId;
        /// <summary>
        /// Read once from application resources in the constructor; paints whichever tab button is
        /// not selected.
        /// </summary>
        private readonly Color p_LightGray;
        /// <summary>
        /// Each status indicator's own color, read in the constructor; ResetAllFilters paints these
        /// back onto the indicator boxes.
        /// </summary>
        private Color overDueColor;
        private Color todoColor;
        private Color needAssistanceColor;
        private Color doneColor;
        private Color inProgressColor;
        /// <summary>
        /// Painted on the indicator box of the status filter that is currently applied.
        /// </summary>
        private Color selectedColor;
        /// <summary>
        /// Full task list from the most recent load, before any status filter; every filter starts
        /// from this list, not from the visible one.
        /// </summary>
        private List<TaskViewModel> taskToShow;
        private PlanServices planServices;
        private DateTime SelectedDate;
        private TimeSpan SelectedTime;
        private PlanViewModel plan;
        /// <summary>
        /// One flag per status filter. A true flag means that filter is applied, so the next tap on
        /// the same filter restores the list instead of filtering again.
        /// </summary>
        private bool OverdueFilter;
        private bool NoStartedFilter;
        private bool NeedAssitenceFilter;
        private bool InProgressFilter;
        private bool DoneFilter;
        private bool missingReason;

        public void DescriptionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            PopupDescription.IsVisible = true;
        }

        /// <summary>
        /// Null when the application's main page is not a MainPage; ViewDetailTask_Tapped then
        /// throws inside its try block and shows the generic error.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        private List<TaskViewModel> TaskToShow
        {
            get => taskToShow;
            set
            {
                // Equals on lists compares references, so assigning any new list raises the
                // change, even if it holds the same items.
                if (Equals(taskToShow, value))
                {
                    return;
                }

                taskToShow = value;
                OnPropertyChanged();
            }
        }

        public PlanViewModel Plan
        {
            get => plan;
            set
            {
                if (Equals(plan, value))
                {
                    return;
                }

                plan = value;
                OnPropertyChanged();
            }
        }

        public bool MissingReason
        {
            get => missingReason;
            set
            {
                if (missingReason == value)
                {
                    return;
                }
                missingReason = value;
                OnPropertyChanged();
            }
        }


        public DetailActivePlanPage(int planId)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(slyTags, CreateTagTemplate());
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;
            // The resource indexer throws for a missing key and the cast throws for a non-Color
            // value, so either fault surfaces during construction.
            p_LightGray = (Color) Application.Current.Resources["p_LightGray"];
            overDueColor = (Color) Application.Current.Resources["p_Red"];
            doneColor = (Color) Application.Current.Resources["p_Green"];
            needAssistanceColor = (Color) Application.Current.Resources["p_Orange"];
            inProgressColor = (Color) Application.Current.Resources["p_Yellow"];
            todoColor = (Color) Application.Current.Resources["p_Brown"];
            selectedColor = (Color) Application.Current.Resources["p_DarkBlue"];


            this.planId = planId;
            planServices = new PlanServices();
            Plan = new PlanViewModel();
            // Both tab buttons stay disabled until the plan loads; the active tab is shown as
            // selected from the start.
            btnActiveTask.IsEnabled = false;
            btnInactiveTask.IsEnabled = false;
            this.btnActiveTask.BackgroundColor = Color.White;
            this.btnInactiveTask.BackgroundColor = p_LightGray;
            this.slyActiveTask.IsVisible = false;

            // Runs after the result popup closes. The page is left only once a complete or cancel
            // request has finished; load errors and generic failures keep the user here.
            PopupError.PostCloseAction = async () =>
            {
                if (completedPlan || canceledPlan)
                {
                    await Navigation.PopAsync();
                }
            };


            // Pull-to-refresh keeps the spinner on while UpdateData reloads, using the planId that
            // was passed to the constructor.
            taskListRefresh.Command = new Command(async () =>
            {
                taskListRefresh.IsRefreshing = true;
                await UpdateData(planId);
                taskListRefresh.IsRefreshing = false;
            });
        }

        /// <summary>
        /// Refreshes the running-time value of the plan and of each visible task whose State is
        /// InProgress. RaisePropertyChanged on ActiveTimeLabel makes bound labels redraw. Any
        /// exception is swallowed, so a failed refresh leaves the old labels in place.
        /// </summary>
        private void UpdateTimeLabels()
        {
            try
            {
                Plan.ActiveTimeUpdate();
                List<TaskViewModel> TasksInProgress = new List<TaskViewModel>();

                Plan?.TasksToShow.ForEach(item =>
                {
                    if (item.State == Constants.InProgress)
                        TasksInProgress.Add(item);
                });

                foreach (var item in TasksInProgress)
                {
                    item.ActiveTimeUpdate();
                    item.RaisePropertyChanged(() => item.ActiveTimeLabel);
                }
            }
            catch (Exception ex)
            { 
            }
        }

        private void BtnInactiveTask_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns at once while
            // GetInactiveTasks runs on the main thread, where it changes controls.
            MainThread.InvokeOnMainThreadAsync(async () => { await GetInactiveTasks(); });
        }

        /// <summary>
        /// Loads the inactive tasks and shows them without status filters. Only these are listed
        /// here, unlike the active view.
        /// </summary>
        private async Task GetInactiveTasks()
        {
            try
            {
                ShowIndicator(true);
                var taskList = await planServices.GetInactivePlanByIdAsync(planId);
                Plan.Name = taskList.Name;    
                TaskToShow = taskList.Tasks;
                this.btnInactiveTask.BackgroundColor = Color.White;
                this.btnActiveTask.BackgroundColor = p_LightGray;
                // ToList makes a new list, so later reassignments of Plan.TasksToShow by the
                // filters leave TaskToShow untouched.
                Plan.TasksToShow = TaskToShow.ToList<TaskViewModel>();
                slyActiveTask.IsVisible = true;
                // Status filters are hidden in this tab, but the tag filter is still rebuilt below
                // from these tasks.
                Plan.ShowStatusFiler = false;
                lblStatusFilter.IsVisible = false;
                lblTotalTasks.Text = $"{plan.TotalInActiveTasks} {AppResources.lblTasks}";
                GetTagList();
                ShowIndicator(false);
            }
            catch (Exception ex)
            {
                ShowIndicator(false);
                PopupError.IsVisible = true;
            }
        }
        
        private void BtnActiveTask_Clicked(object sender, EventArgs e)
        {
            MainThread.InvokeOnMainThreadAsync(async () => { await GetActiveTasks(); });
        }

        /// <summary>
        /// Loads the plan and stores in TaskToShow the tasks whose State differs from
        /// Constants.Completed. It shows those tasks minus any with State 1, then makes the status
        /// filters and the active task counter visible.
        /// </summary>
        private async Task GetActiveTasks()
        {
            try
            {
                ShowIndicator(true);
                var taskList = await planServices.GetActivePlanByIdAsync(planId);
                // Tasks not yet activated are dropped before they are stored, so the filters in this
                // view only see activated tasks.
                TaskToShow = taskList.Tasks.Where(t => t.State != Constants.Completed).ToList();
                Plan.Name = taskList.Name;
                // Reads the same resource key that the constructor stored in the field
                // p_LightGray; this local shadows that field.
                Color p_LightGray = (Color) Application.Current.Resources["p_LightGray"];
                this.btnActiveTask.BackgroundColor = Color.White;
                this.btnInactiveTask.BackgroundColor = p_LightGray;
                // State 1 is dropped only from the displayed list. TaskToShow keeps those tasks,
                // so a status filter, which reads TaskToShow, can list them while the unfiltered
                // view does not.
                Plan.TasksToShow = TaskToShow.Where(t => t.State != 1).ToList();
                slyActiveTask.IsVisible = false;
                Plan.ShowStatusFiler = true;
                lblStatusFilter.IsVisible = true;
                // The counter comes from Plan.TotalActiveTasks, not from the number of tasks
                // listed.
                lblTotalTasks.Text = $"{plan.TotalActiveTasks} {AppResources.lblTasks}";
                GetTagList();
                ShowIndicator(false);
            }
            catch
            {
                // PopupError's Text is not set on this path, so the popup shows whatever text it
                // last held.
                ShowIndicator(false);
                PopupError.IsVisible = true;
            }
        }

        /// <summary>
        /// Flattens the tag lists of the visible tasks, removes duplicates, and sorts them by name,
        /// with every tag unselected. For example, tasks tagged [b, a] and [a] yield a, b.
        /// Rebuilding the list discards any earlier tag selection. A null tag list on a task throws
        /// and lands in the catch block.
        /// </summary>
        private void GetTagList()
        {
            try
            {
                Plan.Tags = Plan.TasksToShow
                    .Select(t => t.Tags)
                    .SelectMany(l => l)
                    .Distinct() 
                    .Select(t => 
                        new Tag()
                        {
                            TagName = t,
                            IsSelected = false
                        })
                    .OrderBy(t => t.TagName)
                    .ToList();

                // The tag filter label is hidden when the visible tasks carry no tags at all.
                lblTagsFilter.IsVisible = Plan.Tags.Count != 0;
            }
            catch (Exception ex)
            {
                ShowIndicator(false);
                PopupError.IsVisible = true;
            }
        }

        /// <summary>
        /// async void handler: ResetAllFilters runs first so that only this filter's box gets
        /// selectedColor. The tag list is then rebuilt from the result.
        /// </summary>
        private async void OverdueFilter_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);
            ResetAllFilters();
            List<TaskViewModel> filteredTasks;

            // Overdue is decided by the task's IsOverDue flag, not by its State, so an overdue
            // task can also match the not-started or in-progress filter.
            if (!OverdueFilter)
            {
                // Tasks not yet activated are excluded before the status test, matching the active
                // view, which never lists them.
                filteredTasks = TaskToShow.Where(t => t.State != Constants.Completed && t.IsOverDue == true).ToList();
                // The flag is set only after ClearStatusFilterFlags has run, so that call cannot
                // undo it, and the next tap on this filter takes the else branch.
                ClearStatusFilterFlags();
                OverdueFilter = true;
                this.selectedBoxViewOverdue.BackgroundColor = selectedColor;
            }
            else
            {
                // A second tap on an applied filter lands here and takes its list from
                // GetTaskViewModels instead of filtering TaskToShow.
                filteredTasks = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = filteredTasks;
            GetTagList();
            // The indicator stays up for a fixed 1.5 seconds, although the filtering above
            // finishes without waiting.
            await Task.Delay(1500);
            ShowIndicator(false);
        }

        private async void NoStartedFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();
            List<TaskViewModel> filteredTasks;

            if (!NoStartedFilter)
            {
                // Any State other than Completed, InProgress and TaskState.Terminada counts as not
                // started. For example, a task whose State is InProgress is left out.
                filteredTasks = TaskToShow.Where(t => t.State != Constants.Completed && t.State != Constants.InProgress &&
                                                   t.State != TaskState.Terminada).ToList();
                ClearStatusFilterFlags();
                NoStartedFilter = true;
                this.selectedBoxViewTodo.BackgroundColor = selectedColor;
            }
            else
            {
                filteredTasks = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = filteredTasks;
            GetTagList();
            await Task.Delay(1500);
            ShowIndicator(false);
        }

        private async void NeedAssistanceFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();
            List<TaskViewModel> filteredTasks;
            if (!NeedAssitenceFilter)
            {
                // Selects by the NeedAssitence flag rather than by State, so one task can match
                // this filter and a state-based filter at once.
                filteredTasks = TaskToShow.Where(t => t.State != Constants.Completed && t.NeedAssitence == true)
                    .ToList();
                ClearStatusFilterFlags();
                NeedAssitenceFilter = true;
                this.selectedBoxViewNeedAssistance.BackgroundColor = selectedColor;
            }
            else
            {
                filteredTasks = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = filteredTasks;
            GetTagList();
            await Task.Delay(1500);
            ShowIndicator(false);
        }


        private async void InProgressFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();
            List<TaskViewModel> filteredTasks;

            if (!InProgressFilter)
            {
                // The first Where keeps the same Completed exclusion as the other filters. After
                // an inactive load, TaskToShow is unfiltered, so this exclusion has tasks to
                // remove.
                filteredTasks = TaskToShow
                    .Where(t => t.State != Constants.Completed)
                    .Where(t => t.State == Constants.InProgress)
                    .ToList();

                ClearStatusFilterFlags();
                InProgressFilter = true;
                this.selectedBoxViewInProgress.BackgroundColor = selectedColor;
            }
            else
            {
                filteredTasks = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = filteredTasks;
            GetTagList();
            await Task.Delay(1500);
            ShowIndicator(false);
        }


        /// <summary>
        /// Same toggle pattern as the other status filters, matching tasks whose State equals
        /// TaskState.Terminada.
        /// </summary>
        private async void DoneFilter_Tapped(object sender, EventArgs args)
        {
            ShowIndicator(true);
            ResetAllFilters();
            List<TaskViewModel> filteredTasks;


            if (!DoneFilter)
            {
                filteredTasks = TaskToShow
                    .Where(t => t.State != Constants.Completed)
                    .Where(t => t.State == TaskState.Terminada)
                    .ToList();

                ClearStatusFilterFlags();
                DoneFilter = true;
                this.selectedBoxViewDone.BackgroundColor = selectedColor;
            }
            else
            {
                filteredTasks = GetTaskViewModels();
                ClearStatusFilterFlags();
            }

            Plan.TasksToShow = filteredTasks;
            GetTagList();
            await Task.Delay(1500);
            ShowIndicator(false);
        }

        /// <summary>
        /// Restores every indicator box to its own status color, so that after a filter handler
        /// paints its box, at most one box shows selectedColor.
        /// </summary>
        private void ResetAllFilters()
        {
            this.selectedBoxViewOverdue.BackgroundColor = overDueColor;
            this.selectedBoxViewDone.BackgroundColor = doneColor;
            this.selectedBoxViewInProgress.BackgroundColor = inProgressColor;
            this.selectedBoxViewNeedAssistance.BackgroundColor = needAssistanceColor;
            this.selectedBoxViewTodo.BackgroundColor = todoColor;
        }

        /// <summary>
        /// Opens the completion confirmation and re-enables its buttons, which
        /// OnOkCompleted_Clicked disables while its request runs.
        /// </summary>
        private void OnComplete_Tapped(object sender, EventArgs e)
        {
            this.btnCompletePlan.IsEnabled = true;
            this.btnCancelCompletePlan.IsEnabled = true;
            this.popupLoadingViewComplete.IsVisible = true;
        }

        private async void OnOkCompleted_Clicked(object sender, EventArgs e)
        {
            this.popupLoadingViewComplete.IsVisible = false;
            ShowIndicator(true);
            // With both buttons disabled, a second tap cannot send CompletePlan again before the
            // result arrives.
            btnCompletePlan.IsEnabled = false;
            btnCancelCompletePlan.IsEnabled = false;
            // A new PlanServices instance is created for this call; it shadows the field of the
            // same name.
            var planServices = new PlanServices();
            var completeResult = await planServices.CompletePlan(Plan.Id);
            // The modals close before the result text is chosen, so only the result popup is left
            // on screen.
            CloseModals();
            if (completeResult)
            {
                completedPlan = true;
                PopupError.Text = AppResources.planCompletedSucesful;
            }
            else if(Settings.HasErrorService)
            {
                PopupError.Text = Settings.MessageErrorservice;
                completedPlan = true;
            }
            else
            {
                PopupError.Text = AppResources.MessageGenericError;
            }
            ShowIndicator(false);
            PopupError.IsVisible = true;
        }

        /// <summary>
        /// Opens the cancellation confirmation and re-enables the buttons that OnOkCancel_Clicked
        /// disables during its request.
        /// </summary>
        private void OnCancel_Tapped(object sender, EventArgs e)
        {
            this.btnCanceledPlan.IsEnabled = true;
            this.btnCancelCanceledPlan.IsEnabled = true;
            this.popupLoadingViewCancel.IsVisible = true;
        }

        /// <summary>
        /// Sends the cancellation only when Plan.ValidatePlan passes; otherwise it sets
        /// MissingReason and the error label text. Any exception is swallowed, so the popups and
        /// indicator stay as they were when it was thrown.
        /// </summary>
        private async void OnOkCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Plan.ValidatePlan())
                {
                    this.popupLoadingViewCancel.IsVisible = false;
                    ShowIndicator(true);
                    btnCanceledPlan.IsEnabled = false;
                    btnCancelCanceledPlan.IsEnabled = false;
                    var planServices = new PlanServices();
                    var cancelRequest = new CancelRequest() {Reason = Plan.CancelReason.Value};
                    var cancelResult = await planServices.CancelPlan(Plan.Id, cancelRequest);
                    if (cancelResult)
                    {
                        canceledPlan = true;
                        PopupError.Text = AppResources.planCanceledSucesful;
                    }
                    else if(Settings.HasErrorService)
                    {
                        PopupError.Text = Settings.MessageErrorservice;
                        // As with completion, a service error message still marks the plan as
                        // cancelled, so the close action leaves the page.
                        canceledPlan = true;
                    }
                    else
                    {
                        PopupError.Text = AppResources.MessageGenericError;
                    }
                    ShowIndicator(false);
                    PopupError.IsVisible = true;
                }
                else
                {
                    MissingReason = true;
                    lblErrorReasonMissing.Text = AppResources.lblErrorReasonMissing;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Opens the tapped task's page. The sender must be a Grid whose BindingContext is a
        /// TaskViewModel; any other sender makes a cast throw, and the catch block shows the
        /// generic error.
        /// </summary>
        private async void ViewDetailTask_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);
            try
            {
                var taskId = ((TaskViewModel) ((Grid) sender).BindingContext).Id;
                var taskName = ((TaskViewModel) ((Grid) sender).BindingContext).Name;
                // IsPresented is set to false on the root page before the push, and the task page
                // goes onto RootPage.Detail's navigation stack rather than this page's.
                RootPage.IsPresented = false;
                await RootPage.Detail.Navigation.PushAsync(new ActiveTaskPage(planId, taskId, taskName));
                ShowIndicator(false);
            }
            catch (Exception ex)
            {
                PopupError.Text = AppResources.MessageGenericError;
                PopupError.IsVisible = true;
                ShowIndicator(false);
            }
        }
    }
}
