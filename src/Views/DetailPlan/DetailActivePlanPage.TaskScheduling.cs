/*
 * Handles the user actions on the active plan detail page: opening the documents, dashboard and
 * history pages, filtering tasks by tag and state, and scheduling or activating the selected tasks
 * through TaskServices. Scheduling and activation each take two steps: a tap shows a confirmation
 * popup, and its OK handler hides that popup, calls the service once per selected task, then
 * refreshes with UpdateData(planId) and BtnActiveTask_Clicked. The date and time pickers write
 * SelectedDate and SelectedTime, and popups and the activity indicator are toggled directly by
 * these handlers.
 */
using zenvevan.Core;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.Documents;
using zenvevan.Views.Plans;
using Plugin.FilePicker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace zenvevan.Views.DetailPlan
{
    public partial class DetailActivePlanPage : BaseContentPage
    {
        #region Events
        async void ViewDocs_Tapped(object sender, EventArgs e)
        {
            // The id comes from Plan.ActivatedFromId, not planId, and is stored in Settings before
            // the documents page is pushed.
            Settings.IdPlanForDocs = Plan.ActivatedFromId;
            await Navigation.PushAsync(new DocumentListPage { Title = Plan.Name });
        }

        void TagFilter_Tapped(object sender, EventArgs e)
        {
            // The tapped label's text is the tag name, and the matching tag is found by name.
            string tagName = (sender as Label).Text;
            var tag = Plan.Tags.Where(t => t.TagName.Equals(tagName)).FirstOrDefault();
            // After toggling, the tag is re-added at the end of the list, so the list is sorted by
            // name again and assigned back to Plan.Tags.
            Plan.Tags.Remove(tag);
            tag.IsSelected = !tag.IsSelected;
            Plan.Tags.Add(tag);
            Plan.Tags = Plan.Tags.OrderBy(t => t.TagName).ToList();
            // With any tag selected, tasks are narrowed by state first and then kept if they share
            // at least one tag with the selection; a task tagged {B, C} stays when {A, B} is
            // selected.
            if(Plan.Tags.Where(t => t.IsSelected).Count() > 0)
            {
                var tagSelectedList = Plan.Tags.Where(t => t.IsSelected).Select(t => t.TagName).ToList();
                // ShowStatusFiler true keeps tasks whose State is not 1, and false keeps only
                // those with State 1.
                var tasksWhithState = Plan.ShowStatusFiler ? TaskToShow.Where(t => t.State != 1) : TaskToShow.Where(t => t.State == 1);
                Plan.TasksToShow = tasksWhithState.Where(t => t.Tags.Intersect(tagSelectedList).Any()).ToList();
            }
            else
            {
                // With no tag selected, only the state filter applies.
                Plan.TasksToShow = Plan.ShowStatusFiler ? TaskToShow.Where(t => t.State != 1).ToList() : TaskToShow.Where(t => t.State == 1).ToList();
            }
        }
        async void ViewDashboard_TappedAsync(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new DashboardPlanPage(Plan, TypePlanDetail.ActivePlan));
        }

        async void ViewHistory_TappedAsync(object sender, EventArgs e)
        {
            // History needs a network connection; offline, an error popup is shown and no page is
            // pushed.
            if (!planServices.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;
            }
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new HistoryPlanPage(planId, TypePlanDetail.ActivePlan));
        }

        void Schedule_Tapped(object sender, EventArgs e)
        {
            // Only opens the confirmation popup; the scheduling itself runs in
            // OnOkSchedule_Clicked.
            popupLoadingViewSchedule.IsVisible = true;
        }

        async void OnOkSchedule_Clicked(object sender, EventArgs e)
        {
            popupLoadingViewSchedule.IsVisible = false;
            ShowIndicator(true);
            if (TaskToShow.Where(t => t.IsSelected).Count() > 0)
            {
                TaskServices taskServices = new TaskServices();
                // The day comes from Plan.SelectedDate and the clock from SelectedTime with
                // seconds dropped, so a time of 14:35:50 schedules at 14:35:00.
                var dateTime = new DateTime(Plan.SelectedDate.Year, Plan.SelectedDate.Month, Plan.SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, 0);
                bool response = true;
                // The loop sends tasks one at a time and combines the results, so the success
                // popup only shows when every call succeeded.
                foreach (TaskViewModel task in TaskToShow.Where(t => t.IsSelected))
                {
                    // Once any call returns false, response stays false, yet the remaining
                    // selected tasks are still sent.
                    response &= await taskServices.ScheduleActivationTaskAsync(task.Id, dateTime);
                
                }
                if (response)
                {
                    lblTaskScheduleActivated.Text = AppResources.taskScheduleSucesful;
                    popupScheduleTask.IsVisible = true;
                    // The indicator is hidden before the refresh, so UpdateData runs without it.
                    ShowIndicator(false);
                    // refresh the list of tasks of the plan
                    await UpdateData(planId);
                    BtnActiveTask_Clicked(this, null);
                }
                else
                {
                    // The service message replaces the popup text only when HasErrorService is
                    // set, with quotes stripped from both ends; otherwise the popup keeps its
                    // previous text.
                    if (Settings.HasErrorService)
                    {
                        PopupError.Text = Settings.MessageErrorservice.TrimStart('\"').TrimEnd('\"');
                    }
                    ShowIndicator(false);
                    PopupError.IsVisible = true;
                }
            }
            else
            {
                ShowIndicator(false);
                // The culture is set before the resource is read so the message follows
                // Settings.CultureInfo.
                AppResources.Culture = Settings.CultureInfo;
                PopupError.Text = AppResources.taskNoSelected;
                PopupError.IsVisible = true;
            }

        }
        void ActivateTask_Tapped(object sender, EventArgs e)
        {
            popupLoadingView.IsVisible = true;
        }
        async void OnOkActivated_Clicked(object sender, EventArgs e)
        {
            popupLoadingView.IsVisible = false;
            ShowIndicator(true);
            if (TaskToShow.Where(t => t.IsSelected).Count() > 0)
            {
                TaskServices taskServices = new TaskServices();
                bool response = true;
                foreach (TaskViewModel task in TaskToShow.Where(t => t.IsSelected))
                {
                    response &= await taskServices.ActivateTaskAsync(task.Id);
                }
                // Unlike scheduling, the indicator is hidden once before branching, covering both
                // outcomes.
                ShowIndicator(false);
                if (response)
                {
                    lblTaskScheduleActivated.Text = AppResources.taskActivatedSucesful;
                    popupScheduleTask.IsVisible = true;
                    // refresh the list of tasks of the plan
                    await UpdateData(planId);
                    BtnActiveTask_Clicked(this, null);
                }
                else
                {
                    if (Settings.HasErrorService)
                    {
                        PopupError.Text = Settings.MessageErrorservice.TrimStart('\"').TrimEnd('\"');
                    }
                    PopupError.IsVisible = true;
                }
            }
            else
            {
                ShowIndicator(false);
                AppResources.Culture = Settings.CultureInfo;
                PopupError.Text = AppResources.taskNoSelected;
                PopupError.IsVisible = true;
            }
        }
        void OnClose_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns at once while the popup is
            // hidden and active tasks reload on the main thread.
            MainThread.InvokeOnMainThreadAsync(async () => 
            { 
                popupScheduleTask.IsVisible = false;
                await GetActiveTasks();  
            });
        }

        void OnCancel_Clicked(object sender, EventArgs e)
        {
            CloseModals();
        }

        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            SelectedDate = DateTime.Now;
            SelectedDate = dpkSelectedDate.Date;
        }

        void TimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SelectedTime = new TimeSpan();
            // This handler runs for every property change of the time picker, so SelectedTime is
            // re-read each time.
            SelectedTime = tpkSelectedTime.Time;
        }
        #endregion
        #region Methods
        protected void CloseModals()
        {
            popupLoadingView.IsVisible = false;
            popupLoadingViewSchedule.IsVisible = false;
            popupLoadingViewComplete.IsVisible = false;
            popupLoadingViewCancel.IsVisible = false;
            // The reason error label is cleared only while MissingReason is set, and the flag is
            // reset with it.
            if (MissingReason)
            {
                lblErrorReasonMissing.Text = string.Empty;
                MissingReason = false;
            }
        }
        void ClearStatusFilterFlags()
        {
            // Resets all five status filter flags to false.
            OverdueFilter = false;
            NoStartedFilter = false;
            NeedAssitenceFilter = false;
            InProgressFilter = false;
            DoneFilter = false;
        }

        List<TaskViewModel> GetTaskViewModels()
        {
            // Keeps tasks whose State is not 1, the same rule used when ShowStatusFiler is true.
            return TaskToShow.Where(t => t.State != 1).ToList();
        }

        protected async override Task DoInitialize()
        {
            // Page initialization loads the plan's data through UpdateData.
            await UpdateData(planId);
        }
        #endregion Methods
        void ShowIndicator(bool show)
        {
            // The spinner and its containing layout are switched together so the overlay appears
            // and disappears as one.
            activityIndicator.IsRunning = show;
            activityIndicatorLayout.IsVisible = show;
        }
    }// end class
}//end namespace
