/*
 * Drives the notification inbox. It loads one day of history from NotifyServices into
 * Notifications, shows it newest-first through NotificationsToShow, and filters that list by
 * title. A tapped notification is marked read, then either opens an inline response prompt (custom
 * notifications) or pushes a plan or task page chosen by the user's role and by plan and task
 * status. The async commands share OnException, which clears the busy and refreshing flags, drops
 * the selection and shows the message. Navigation helpers report unusable plans or tasks by
 * throwing ApplicationException with a localized text, so that text reaches the user this way.
 * SearchDate and lastSearchedDate together record which day is loaded.
 */
using MvvmHelpers.Commands;
using zenvevan.Core.ApiServices;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.Views;
using zenvevan.Views.DetailPlan;
using zenvevan.Views.Tasks.CompletedPlan;
using zenvevan.Views.UserProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Page = Xamarin.Forms.Page;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;

namespace zenvevan.ViewModels
{
    public class NotificationInboxViewModel : Base.ViewModelBase
    {
        /// <summary>
        /// The day last loaded. LoadByDateCommand compares against it to skip reloading the same
        /// day, and puts SearchDate back to it when offline.
        /// </summary>
        private DateTime lastSearchedDate;
        private DateTime searchDate;
        private bool searchIsVisible;
        private bool responseYes;
        private bool responseNo;
        /// <summary>
        /// Three states: null while a load is running, true when the loaded day has notifications,
        /// false when it has none. An exception during loading leaves it null.
        /// </summary>
        private bool? showData;
        /// <summary>
        /// True while the inline prompt for a custom notification is open.
        /// AskForResponseOrShowNotification sets it and ClearAskForResponse resets it.
        /// </summary>
        private bool showAskForResponseOrShowNotification;
        private string filter;
        private bool isRefreshing;
        private NotificationHistoryViewModel selectedNotificationHistoryViewModel;
        /// <summary>
        /// The full list returned by the service. NotificationsToShow is either a newest-first copy
        /// of it or a title-filtered copy.
        /// </summary>
        private List<NotificationHistoryViewModel> notifications;
        private List<NotificationHistoryViewModel> notificationsToShow;

        private readonly NotifyServices notifyServices;
        private readonly TaskServices taskServices;
        /// <summary>
        /// Used only for its Navigation stack, to push detail pages.
        /// </summary>
        private readonly Page page;

        public DateTime SearchDate
        {
            get => searchDate;
            set
            {
                if (DateTime.Equals(searchDate, value)) return;

                searchDate = value;

                OnPropertyChanged(nameof(SearchDate));
                RaisePropertyChanged(() => SearchDate);

            }
        }

        public bool SearchIsVisible
        {
            get => searchIsVisible;
            set
            {
                if (searchIsVisible == value) return;

                searchIsVisible = value;

                OnPropertyChanged(nameof(SearchIsVisible));
                RaisePropertyChanged(() => SearchIsVisible);
            }
        }

        public bool ResponseYes
        {
            get => responseYes;
            set
            {
                if (responseYes == value) return;

                // Besides notifying, this setter re-queries SendResponseCommand's can-execute,
                // which needs ResponseYes or ResponseNo to be true. Choosing either one enables
                // sending, and clearing both disables it.
                responseYes = value;

                OnPropertyChanged(nameof(ResponseYes));
                RaisePropertyChanged(() => ResponseYes);

                ((AsyncCommand)SendResponseCommand).RaiseCanExecuteChanged();
            }
        }

        public bool ResponseNo
        {
            get => responseNo;
            set
            {
                if (responseNo == value) return;

                responseNo = value;

                OnPropertyChanged(nameof(ResponseNo));
                RaisePropertyChanged(() => ResponseNo);

                ((AsyncCommand)SendResponseCommand).RaiseCanExecuteChanged();
            }
        }

        public bool? ShowData
        {
            get => showData;
            set
            {
                if (Nullable.Equals(showData, value)) return;

                showData = value;

                OnPropertyChanged(nameof(ShowData));
                RaisePropertyChanged(() => ShowData);
            }
        }

        public bool ShowAskForResponseOrShowNotification
        {
            get => showAskForResponseOrShowNotification;
            set
            {
                if (showAskForResponseOrShowNotification == value) return;

                showAskForResponseOrShowNotification = value;

                OnPropertyChanged(nameof(ShowAskForResponseOrShowNotification));
                RaisePropertyChanged(() => ShowAskForResponseOrShowNotification);
            }
        }

        public string Filter
        {
            get => filter;
            set
            {
                if (string.Equals(filter, value, StringComparison.Ordinal)) return;

                filter = value;

                OnPropertyChanged(nameof(Filter));
                RaisePropertyChanged(() => Filter);
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value) return;

                isRefreshing = value;

                OnPropertyChanged(nameof(IsRefreshing));
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public NotificationHistoryViewModel SelectedNotificationHistoryViewModel
        {
            get => selectedNotificationHistoryViewModel;
            set
            {
                if (Equals(selectedNotificationHistoryViewModel, value)) return;

                selectedNotificationHistoryViewModel = value;

                OnPropertyChanged(nameof(SelectedNotificationHistoryViewModel));
                RaisePropertyChanged(() => SelectedNotificationHistoryViewModel);
            }
        }

        public List<NotificationHistoryViewModel> Notifications
        {
            get => notifications;
            set
            {
                if (Equals(notifications, value)) return;

                notifications = value;

                OnPropertyChanged(nameof(Notifications));
                RaisePropertyChanged(() => Notifications);
            }
        }

        public List<NotificationHistoryViewModel> NotificationsToShow
        {
            get => notificationsToShow;
            set
            {
                if (Equals(notificationsToShow, value)) return;

                notificationsToShow = value;

                OnPropertyChanged(nameof(NotificationsToShow));
                RaisePropertyChanged(() => NotificationsToShow);
            }
        }

        public ICommand RefreshCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand ToggleSearchCommand { get; }
        public ICommand NotificationSelectedCommand { get; }
        public ICommand CancelResponseCommand { get; }
        public ICommand SendResponseCommand { get; }
        public ICommand LoadByDateCommand { get; }

        public ICommand AskForResponseCommand { get; }

        public NotificationInboxViewModel(NotifyServices notifyServices, TaskServices taskServices, Page page)
        {
            this.notifyServices = notifyServices;
            this.taskServices = taskServices;
            this.page = page;

            // Only the async commands get OnException; the plain Command handlers do no network
            // work and throw nothing themselves.
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand, onException: OnException);
            SearchCommand = new Command(ExecuteSearchCommand);
            ToggleSearchCommand = new Command(ExecuteToggleSearchCommand);
            NotificationSelectedCommand = new AsyncCommand<NotificationHistoryViewModel>(ExecuteNotificationSelectedCommand, onException: OnException);
            CancelResponseCommand = new Command(ExecuteCancelResponseCommand);
            SendResponseCommand = new AsyncCommand(ExecuteSendResponseCommand, CanExecuteSendResponseCommand, OnException);
            LoadByDateCommand = new AsyncCommand(ExecuteLoadByDateCommand, onException: OnException);

            AskForResponseCommand = new Command<NotificationHistoryViewModel>(ExecuteAskForResponseCommand);

            // Both dates start at the current time, so LoadByDateCommand for today returns early.
            // The first load has to come through LoadNotifications or RefreshCommand.
            SearchDate = lastSearchedDate = DateTime.Now;
        }

        /// <summary>
        /// Only sets the selection. It does not open the prompt, unlike
        /// AskForResponseOrShowNotification.
        /// </summary>
        private void ExecuteAskForResponseCommand(NotificationHistoryViewModel notificationHistoryViewModel)
        {
            SelectedNotificationHistoryViewModel = notificationHistoryViewModel;
        }

        private async Task ExecuteLoadByDateCommand()
        {
            // Only the date parts are compared. For example, 10 March 09:00 against 10 March 18:00
            // causes no reload.
            if (SearchDate.Date == lastSearchedDate.Date) return;

            if (!notifyServices.RequestCurrentNetworkState())
            {
                // Puts the picker back on the day actually loaded before the exception is passed
                // to OnException.
                SearchDate = lastSearchedDate;
                throw new Core.ApiServices.Base.InternetExceptionException();
            }

            await LoadNotifications();
        }

        /// <summary>
        /// The command parameter is ignored; only the two response flags matter.
        /// </summary>
        private bool CanExecuteSendResponseCommand(object arg)
        {
            return ResponseYes || ResponseNo;
        }

        private async Task ExecuteSendResponseCommand()
        {
            // IsBusy stays true until LoadNotifications finishes and resets it. If the send
            // throws, OnException resets it instead.
            IsBusy = true;

            // The answer sent is ResponseYes itself: true when Yes was chosen, false when only No
            // was chosen.
            await notifyServices.SendResponseNotificationAsync(SelectedNotificationHistoryViewModel.Id, ResponseYes);

            // The prompt is cleared before reloading, so it closes and both flags return to false,
            // which disables the send command again.
            ClearAskForResponse();
            await LoadNotifications();
        }

        private void ClearAskForResponse()
        {
            ResponseYes = false;
            ResponseNo = false;
            SelectedNotificationHistoryViewModel = null;
            ShowAskForResponseOrShowNotification = false;
        }

        private void ExecuteCancelResponseCommand()
        {
            ClearAskForResponse();
        }

        /// <summary>
        /// Handles a tap on a notification. It checks the network, marks the item read if needed,
        /// and then either opens the prompt for a custom notification or navigates. Any exception
        /// thrown here or in the helpers ends in OnException.
        /// </summary>
        private async Task ExecuteNotificationSelectedCommand(NotificationHistoryViewModel notificationHistoryViewModel)
        {
            // A null parameter, such as from a list deselection, is ignored before IsBusy is
            // touched.
            if (notificationHistoryViewModel == null) return;

            IsBusy = true;

            if (!notifyServices.RequestCurrentNetworkState())
            {
                throw new Core.ApiServices.Base.InternetExceptionException();
            }

            // The item is marked read on the server only once. ReadDate is set locally only after
            // that call succeeds, so later taps skip the call.
            if (!notificationHistoryViewModel.ReadDate.HasValue)
            {
                await notifyServices.MarkNotificationAsReadAsync(notificationHistoryViewModel.Id);
                notificationHistoryViewModel.ReadDate = DateTime.Now;
            }

            // Custom notifications never navigate. The helper clears IsBusy itself because this
            // return skips the reset at the end of the method.
            if (notificationHistoryViewModel.IsCustomNotification)
            {
                AskForResponseOrShowNotification(notificationHistoryViewModel);
                return;
            }

            // For the User role, only task notifications navigate, after an assignment check;
            // plan-only notifications do nothing. For other roles, a plan without a task goes to
            // GoToPlan and any task goes to GoToTask.
            if (Settings.RoleId == (int)Models.Constants.Roles.User)
            {
                if (notificationHistoryViewModel.Task != null)
                    await GoToUserTask(notificationHistoryViewModel);
            }
            else if (notificationHistoryViewModel.Task == null && notificationHistoryViewModel.ActivatedPlan != null)
            {
                await GoToPlan(notificationHistoryViewModel);
            }
            else if (notificationHistoryViewModel.Task != null)
            {
                await GoToTask(notificationHistoryViewModel);
            }

            // Reached after a navigation or when no branch applies. On an exception, OnException
            // performs the same two resets.
            SelectedNotificationHistoryViewModel = null;
            IsBusy = false;
        }

        /// <summary>
        /// Fetches the task again to check its current assignment. It navigates only if the current
        /// user is assigned, the task's plan is Active, and the task is Active, InProgress or
        /// Restarted. Every other case throws an ApplicationException with a localized message that
        /// OnException shows.
        /// </summary>
        private async Task GoToUserTask(NotificationHistoryViewModel notificationHistoryViewModel)
        {
            var task = await taskServices.GetTaskById(notificationHistoryViewModel.Task.Id);

            if (task.AssignedUserList.Any(x => x.Id == Settings.IdUser))
            {
                var taskId = notificationHistoryViewModel.Task.Id;
                var taskTitle = notificationHistoryViewModel.Task.Title;
                var taskStatus = notificationHistoryViewModel.Task.Status;
                // The plan id comes from the task's own ActivatedPlan, not from the notification's
                // ActivatedPlan property.
                var planId = notificationHistoryViewModel.Task.ActivatedPlan.Id;

                if (notificationHistoryViewModel.Task.ActivatedPlan.Status == PlanStatus.Active)
                {
                    if (taskStatus == PlanTaskStatus.Active || taskStatus == PlanTaskStatus.InProgress || taskStatus == PlanTaskStatus.Restarted)
                        await page.Navigation.PushAsync(new UserActiveTask(taskId, planId, taskTitle));
                    else
                        throw new ApplicationException(AppResources.TheTaskIsNoLongerAvailable);

                }
                else
                {
                    throw new ApplicationException(AppResources.ThePlanIsNoLongerAvailable);

                }
            }
            else
            {
                throw new ApplicationException(AppResources.TheTaskIsNoLongerAvailable);
            }
        }

        /// <summary>
        /// Maps the plan's status to a page. The completed and cancelled pages also receive the
        /// plan name, while the active page receives only the id. Inactive and NotAvailable throw,
        /// and any status not listed falls through with no navigation.
        /// </summary>
        private async Task GoToPlan(NotificationHistoryViewModel notificationHistoryViewModel)
        {
            var activActivatedPlan = notificationHistoryViewModel.ActivatedPlan;
            var planName = activActivatedPlan.Name;
            var planStatus = activActivatedPlan.Status;
            var planId = activActivatedPlan.Id;

            switch (planStatus)
            {
                case PlanStatus.Completed:
                    await page.Navigation.PushAsync(new DetailCompletedPlanPage(planId, planName));
                    break;
                case PlanStatus.Cancelled:
                    await page.Navigation.PushAsync(new DetailCancelledPlanPage(planId, planName));
                    break;
                case PlanStatus.Active:
                    await page.Navigation.PushAsync(new DetailActivePlanPage(planId));
                    break;
                case PlanStatus.Inactive:
                case PlanStatus.NotAvailable:
                    throw new ApplicationException(AppResources.ThePlanIsNoLongerAvailable);
            }
        }

        /// <summary>
        /// Chooses a page from the status of the task's plan. The task must be Active, InProgress
        /// or Restarted in each plan state, or it is reported as no longer available. Completed and
        /// cancelled plans both open CompletedPlanTaskPage, each with its own date.
        /// </summary>
        private async Task GoToTask(NotificationHistoryViewModel notificationHistoryViewModel)
        {
            var taskStatus = notificationHistoryViewModel.Task.Status;
            var taskId = notificationHistoryViewModel.Task.Id;
            var taskTitle = notificationHistoryViewModel.Task.Title;
            var planId = notificationHistoryViewModel.Task.ActivatedPlan.Id;

            switch (notificationHistoryViewModel.Task.ActivatedPlan.Status)
            {
                case PlanStatus.Active:
                    if (taskStatus == PlanTaskStatus.Active ||
                        taskStatus == PlanTaskStatus.InProgress ||
                        taskStatus == PlanTaskStatus.Restarted)
                        await page.Navigation.PushAsync(new ActiveTaskPage(planId, taskId, taskTitle));
                    else
                        throw new ApplicationException(AppResources.TheTaskIsNoLongerAvailable);
                    break;

                case PlanStatus.Completed:
                    if (taskStatus == PlanTaskStatus.Active ||
                        taskStatus == PlanTaskStatus.InProgress ||
                        taskStatus == PlanTaskStatus.Restarted)
                    {
                        // A completed plan needs CompletionDate set. If it is null, .Value throws
                        // InvalidOperationException, which goes to OnException.
                        var completedDate = notificationHistoryViewModel.Task.ActivatedPlan.CompletionDate.Value;
                        await page.Navigation.PushAsync(new CompletedPlanTaskPage(planId, taskId, taskTitle, completedDate));
                    }
                    else
                        throw new ApplicationException(AppResources.TheTaskIsNoLongerAvailable);
                    break;

                case PlanStatus.Cancelled:

                    if (taskStatus == PlanTaskStatus.Active ||
                        taskStatus == PlanTaskStatus.InProgress ||
                        taskStatus == PlanTaskStatus.Restarted)
                    {
                        // Likewise, a cancelled plan needs CancellationDate, which is passed in
                        // place of a completion date.
                        var cancelledDate = notificationHistoryViewModel.Task.ActivatedPlan.CancellationDate.Value;
                        await page.Navigation.PushAsync(new CompletedPlanTaskPage(planId, taskId, taskTitle, cancelledDate));
                    }
                    else
                        throw new ApplicationException(AppResources.TheTaskIsNoLongerAvailable);
                    break;
                // Any other plan status, such as Inactive, is reported as a plan that is no longer
                // available.
                default:
                    throw new ApplicationException(AppResources.ThePlanIsNoLongerAvailable);

            }
        }

        /// <summary>
        /// Opens the inline prompt or detail view for a custom notification. IsBusy is cleared here
        /// because the caller returns before its own reset.
        /// </summary>
        private void AskForResponseOrShowNotification(NotificationHistoryViewModel notificationHistoryViewModel)
        {
            IsBusy = false;
            ShowAskForResponseOrShowNotification = true;
            SelectedNotificationHistoryViewModel = notificationHistoryViewModel;
        }

        /// <summary>
        /// Shared error handler for the async commands and LoadNotifications. It resets all
        /// progress state and drops the selection, then exposes the message through ErrMessage and
        /// HasError.
        /// </summary>
        private void OnException(Exception exception)
        {
            IsBusy = false;
            IsRefreshing = false;
            SelectedNotificationHistoryViewModel = null;
            ErrMessage = exception.Message;
            HasError = true;
        }

        private void ExecuteToggleSearchCommand()
        {
            SearchIsVisible = !SearchIsVisible;
        }

        private void ExecuteSearchCommand()
        {
            // Before the first load there is nothing to filter.
            if (Notifications == null) return;

            // An empty filter shows Notifications itself, in service order rather than
            // newest-first. Otherwise it is a case-insensitive title match. For example, "pay"
            // matches "Payment due".
            NotificationsToShow = string.IsNullOrEmpty(Filter)
                ? Notifications
                : new List<NotificationHistoryViewModel>(Notifications.Where(p => p.Title.Contains(Filter, StringComparison.InvariantCultureIgnoreCase)));
        }

        private async Task ExecuteRefreshCommand()
        {
            // Stops the pull-to-refresh indicator immediately; LoadNotifications shows progress
            // through IsBusy instead.
            IsRefreshing = false;

            if (!notifyServices.RequestCurrentNetworkState())
            {
                throw new Core.ApiServices.Base.InternetExceptionException();
            }

            await LoadNotifications();
        }

        /// <summary>
        /// Loads one day of history and sets the display list, the date state and ShowData. It
        /// catches its own exceptions: a cancellation only clears IsBusy, while any other error
        /// goes to OnException.
        /// </summary>
        public async Task LoadNotifications()
        {
            try
            {
                ShowData = null;
                IsBusy = true;

                // Offline, both dates jump to now, so today is requested instead of the chosen
                // day.
                if (!notifyServices.RequestCurrentNetworkState())
                {
                    lastSearchedDate = SearchDate = DateTime.Now;
                }

                // Only the date part of SearchDate is sent to the service.
                Notifications = await notifyServices.NotificationHistorysAsync(SearchDate.Date);

                if (Notifications.Count > 0)
                {
                    // Both dates move to the earliest SendDate among the results. For example,
                    // asking for 12 March and getting items sent on 10 and 11 March sets
                    // SearchDate to 10 March, so a later LoadByDate for 10 March returns early.
                    lastSearchedDate = SearchDate = Notifications.Min(x => x.SendDate).Date;

                    // Newest received first. This order is lost when ExecuteSearchCommand runs,
                    // because it filters the unsorted Notifications.
                    NotificationsToShow = Notifications.OrderByDescending(n => n.Received).ToList();

                    ShowData = true;
                }
                else
                {
                    // With no results the chosen day is kept, with its time dropped, so picking
                    // that day again does not reload.
                    lastSearchedDate = SearchDate.Date;
                    ShowData = false;
                }

                IsBusy = false;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // A cancelled load only clears IsBusy: no error is shown and ShowData stays null.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }
    }
}
