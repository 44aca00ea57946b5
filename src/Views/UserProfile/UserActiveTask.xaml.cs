/*
 * Shows one task to the user. It loads the task by id through TaskServices, binds the returned
 * view model to the page, and sets which parts are visible: documents, map or a no-location label.
 * It also refreshes an active-time label every second. DoInitialize loads the task and then starts
 * a one-second timer tagged with a version number. OnDisappearing and any later DoInitialize raise
 * timerVersion, which stops older timers. Start, finish and assistance actions call the service
 * and then show PopupError, whose close action reloads the task only after a successful start or
 * finish. Other taps push chat, history, document or user pages onto RootPage.Detail's navigation
 * stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using zenvevan.Core.ApiServices;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.Resources;
using zenvevan.Views.Base;
using zenvevan.Views.CustomControls;
using zenvevan.Views.ManageTaskUsers;
using zenvevan.Views.Tasks;

namespace zenvevan.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserActiveTask : BaseContentPage
    {
        /// <summary>
        /// Set once in the constructor and passed to every service call and every page pushed from
        /// here.
        /// </summary>
        private int idPlan;
        private int idTask;
        private bool chatEnabled;
        /// <summary>
        /// Copied from the view model by DetailsTask and read by ViewMap_Tapped, so they keep their
        /// defaults until a task with a location has loaded.
        /// </summary>
        private double latitude;
        private double longitude;
        /// <summary>
        /// Set only by a successful start or finish, then read and cleared by PopupError's close
        /// action to decide whether to reload.
        /// </summary>
        private bool startedTask;
        private bool doneTask;
        private string taskName;
        /// <summary>
        /// Replaced with a new instance on every LoadTaskAsync call.
        /// </summary>
        private TaskServices taskService;
        /// <summary>
        /// Stays null until a load returns a model, which is why the timer callback checks it
        /// before use.
        /// </summary>
        private ActiveTaskForTaskViewViewModel activeTaskViewModel;
        private Pin pin;
        private UserMainPage RootPage => Application.Current.MainPage as UserMainPage;
        /// <summary>
        /// Cleared at the start of DoInitialize and set only after LoadTaskAsync finishes without
        /// an exception; ViewHistory_Tapped ignores taps while it is false.
        /// </summary>
        private bool finishLoad;
        /// <summary>
        /// Generation counter for the one-second timers; a timer keeps running only while the
        /// version it captured still equals this value.
        /// </summary>
        private int timerVersion;

        /// <summary>
        /// Raises a property change only when the value actually changes; LoadTaskAsync sets it
        /// from the task state.
        /// </summary>
        private bool ChatEnabled
        {
            get => chatEnabled;

            set
            {
                if (chatEnabled == value) return;
                chatEnabled = value;
                OnPropertyChanged(nameof(ChatEnabled));
            }
        }

        /// <summary>
        /// Ordinal comparison, so a name differing only in case still counts as a change; the
        /// constructor sets it from its argument and LoadTaskAsync overwrites it with the loaded
        /// name.
        /// </summary>
        private string TaskName
        {
            get => taskName;

            set
            {
                if (string.Equals(taskName, value, StringComparison.Ordinal)) return;
                taskName = value;
                OnPropertyChanged(nameof(TaskName));
            }
        }

        public UserActiveTask(int idTask, int idPlan, string taskName)
        {
            InitializeComponent();
            // Item templates are set before any BindingContext exists, so the bindable layouts can
            // build items as soon as the view model is bound.
            BindableLayout.SetItemTemplate(slyUsers, CreateProfilePhotoTemplate());
            BindableLayout.SetItemTemplate(slyListFiles, CreateFileTemplate());

            taskService = new TaskServices();
            ForceRefreshOnAppearing = true;

            this.idTask = idTask;
            this.idPlan = idPlan;
            TaskName = taskName;

            // ViewMap_iOS starts visible on iOS only, but LoadTaskAsync later sets its visibility
            // from HasLocation on every platform.
            if (Device.RuntimePlatform == "iOS")
            {
                ViewMap_iOS.IsVisible = true;
            }

            lblTaskName.Text = TaskName;

            // Runs after PopupError closes, so every error or success popup from this page ends
            // here.
            PopupError.PostCloseAction = async () =>
            {
                // After a service or authorization error the page leaves the stack;
                // HasErrorService is cleared here, while NotAuthorized is reset by the next
                // DoInitialize.
                if (Settings.NotAuthorized || Settings.HasErrorService)
                {
                    Settings.HasErrorService = false;
                    await RootPage.Detail.Navigation.PopAsync();
                }

                // startedTask and doneTask are cleared before the reload, so only the popup that
                // follows a start or finish triggers one.
                if (startedTask || doneTask)
                {
                    startedTask = false;
                    doneTask = false;
                    await LoadTaskAsync();
                }
            };
        }
        
        protected override async Task DoInitialize()
        {
            // The version is captured before awaiting the load. For example, the first call takes
            // version 1, disappearing raises timerVersion to 2, the old timer's next tick sees 1
            // != 2 and returns false, and reappearing starts a new timer with version 3.
            var version = ++timerVersion;
            Settings.NotAuthorized = false;
            finishLoad = false;
            await LoadTaskAsync();

            // The timer fires every second until the page disappears or a later DoInitialize
            // call starts a newer one.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Returning false tells Device.StartTimer to stop repeating.
                if (version != timerVersion)
                    return false;
                // Keeps ticking without updating when no model has loaded yet, so a later
                // successful reload is picked up.
                if (activeTaskViewModel == null)
                    return true;

                activeTaskViewModel.ActiveTimeUpdate();
                lblActiveTimeLabel.Text = activeTaskViewModel.ActiveTimeLabel;
                return true;
            });
        }

        protected override void OnDisappearing()
        {
            timerVersion++;
            base.OnDisappearing();
        }

        /// <summary>
        /// Any exception, including one raised by a null model when reading its name, ends in the
        /// generic error popup and leaves finishLoad false.
        /// </summary>
        private async Task LoadTaskAsync()
        {
            try
            {
                ShowIndicator(true);
                taskService = new TaskServices();
                activeTaskViewModel = await taskService.GetTaskById<ActiveTaskForTaskViewViewModel>(idTask);

                lblTaskName.Text = activeTaskViewModel.Name;
                TaskName = activeTaskViewModel.Name;
                ChatEnabled = activeTaskViewModel.State == 2 || activeTaskViewModel.State == 3;
                BindingContext = activeTaskViewModel;


                // The active-time label is filled at once so it does not stay empty until the
                // first timer tick.
                activeTaskViewModel.ActiveTimeUpdate();
                lblActiveTimeLabel.Text = activeTaskViewModel.ActiveTimeLabel;
                activeTaskViewModel.SetMaxAmountOfDocuments();

                // The null-conditional makes a null DocumentList compare as null > 0, which is
                // false, so documents are hidden both when the list is null and when it is empty.
                var haveDocuments = activeTaskViewModel.DocumentList?.Count > 0;
                slyViewFiles.IsVisible = haveDocuments;
                slyListFiles.IsVisible = haveDocuments;
                bvwDocsSeparator.IsVisible = haveDocuments;

                // DetailsTask reads Latitude.Value and Longitude.Value, so it is called only when
                // the model reports a location.
                if (activeTaskViewModel.HasLocation)
                {
                    DetailsTask();
                    lblNoLocation.IsVisible = false;
                    SpaceMap.IsVisible = true;
                    ViewMap_iOS.IsVisible = true;
                    MapArea.IsVisible = true;
                }
                else
                {
                    lblNoLocation.IsVisible = true;
                    SpaceMap.IsVisible = false;
                    ViewMap_iOS.IsVisible = false;
                    MapArea.IsVisible = false;
                }

                // Marks the task as read for every state except 1, after the page has been filled.
                if (activeTaskViewModel.State != 1)
                    await taskService.MarkAsReadAsync(idTask);

                finishLoad = true;
                ShowIndicator(false);
            }
            catch 
            {
                ShowIndicator(false);
                PopupError.Text = AppResources.MessageGenericError;
                PopupError.IsVisible = true;
            }

        }

        /// <summary>
        /// Centers the map on the task position with a one-mile radius and adds a place pin whose
        /// address is the task's location text; the coordinates are also kept for ViewMap_Tapped.
        /// </summary>
        public void DetailsTask()
        {
            
            latitude = activeTaskViewModel.Latitude.Value;
            longitude = activeTaskViewModel.Longitude.Value;
            var info = activeTaskViewModel.Location;

            MapTask.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Position(latitude, longitude), Distance.FromMiles(1.0)));

            var position = new Position(latitude, longitude);
            pin = new Pin
            {
                Type = PinType.Place,
                Position = position,
                Label = "",
                Address = info
            };

            MapTask.Pins.Add(pin);
        }

        async void ViewAllDocs_Tapped(object sender, EventArgs e)
        {
            // The documents page receives the task through Settings rather than its constructor,
            // so both values are set before the push.
            Settings.IdTaskForDocs = idTask;
            Settings.IsActiveTask = true;
            await RootPage.Detail.Navigation.PushAsync(new TaskDocumentsPage
            {
                Title = activeTaskViewModel.Name
            });
        }

        async void ViewChat_Tapped(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new ChatPage(idTask, idPlan, TaskName));
        }

        async void ViewHistory_Tapped(object sender, EventArgs e)
        {
            // The network check comes before finishLoad, so an offline user gets the offline popup
            // even while the page is still loading.
            if (!taskService.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;
            }

            if (!finishLoad)
                return;

            // History opens only when the loaded model has a group list.
            if (activeTaskViewModel.GroupList != null)
            {
                RootPage.IsPresented = false;
                await RootPage.Detail.Navigation.PushAsync(new UserHistoryTaskPage(idTask, idPlan, TaskName, activeTaskViewModel.GroupList, false));
            }
        }

        void StartTask_Clicked(object sender, EventArgs e)
        {
            popupActivateTask.IsVisible = true;
        }

        /// <summary>
        /// On failure the popup keeps its previous text unless the service reported an error
        /// message; the reload in PostCloseAction happens only when startedTask was set here.
        /// </summary>
        async void OnOkActivated_Clicked(object sender, EventArgs e)
        {
            popupActivateTask.IsVisible = false;

            ShowIndicator(true);
            var started = await taskService.StartTaskAsync(idTask);
            ShowIndicator(false);

            if (started)
            {
                startedTask = true;
                PopupError.Text = AppResources.taskStartSucesful;
            }
            else
            {
                if (Settings.HasErrorService)
                    PopupError.Text = Settings.MessageErrorservice;
            }

            PopupError.IsVisible = true;
        }

        void OnCancelActivated_Clicked(object sender, EventArgs e)
        {
            popupActivateTask.IsVisible = false;
        }

        void DoneTask_Clicked(object sender, EventArgs e)
        {
            popupDoneTask.IsVisible = true;
        }

        /// <summary>
        /// Same flow as starting a task, but completion also passes idPlan and sets doneTask for
        /// the reload.
        /// </summary>
        async void OnOkDoneTask(object sender, EventArgs e)
        {
            popupDoneTask.IsVisible = false;

            ShowIndicator(true);
            var completed = await taskService.CompleteTaskAsync(idTask, idPlan);
            ShowIndicator(false);
            
            if (completed)
            {
                doneTask = true;
                PopupError.Text = AppResources.taskDoneSucesful;
            }
            else
            {
                if (Settings.HasErrorService)
                {
                    PopupError.Text = Settings.MessageErrorservice;
                }
            }

            PopupError.IsVisible = true;
        }

        void btnCancelDoneTask(object sender, EventArgs e)
        {
            popupDoneTask.IsVisible = false;
        }

        async void Need_Assistence_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);
            // The frame is disabled while the request runs so a second tap cannot send an
            // overlapping request.
            frmNeedAssistence.IsEnabled = false;
            
            // The culture is set before the resource strings are read, so the chat messages are
            // sent in the user's language.
            AppResources.Culture = Settings.CultureInfo;

            ChatServices chatServices = new ChatServices();
            SignalRService signalR = new SignalRService();
            var groupChatName = SignalRService.GetGroupChatName(idPlan, idTask);
            // A single timestamp is shared by the stored chat message and the SignalR broadcast.
            var date = DateTime.Now;
            bool isActive = false;
            // This toggles the request: if assistance is already needed it is cancelled, otherwise
            // it is asked for. activeTaskViewModel.NeedAssistance follows each request that
            // succeeds, so a second tap sends the opposite one.
            try
            {
                if (activeTaskViewModel.NeedAssistance)
                {
                    isActive = await taskService.NotNeedAssitenceTaskAsync(idTask);
            
                    if (isActive)
                    {
                        activeTaskViewModel.NeedAssistance = false;
                        lblNeedAssitence.Text = AppResources.chatTaskNoRequireAsistence;
                        // The SignalR broadcast is sent only after the chat service has accepted
                        // the message.
                        if (await chatServices.SendMessage(AppResources.chatTaskNoRequireAsistence ?? string.Empty, idTask, date))
                            await signalR.SendMessageGroupAsync(groupChatName, Settings.UserName, AppResources.chatTaskNoRequireAsistence ?? string.Empty, date);
                    }
                
                }
                else
                {
                    isActive = await taskService.NeedAssitenceTaskAsync(idTask);
            
                    if (isActive)
                    {
                        activeTaskViewModel.NeedAssistance = true;
                        lblNeedAssitence.Text = AppResources.chatTaskRequireAssistence;
                        if (await chatServices.SendMessage(AppResources.chatTaskRequireAssistence ?? string.Empty, idTask, date))
                            await signalR.SendMessageGroupAsync(groupChatName, Settings.UserName, AppResources.chatTaskRequireAssistence ?? string.Empty, date);
                    }
                }
            }
            catch (BaseServicesException)
            {
            }

            frmNeedAssistence.IsEnabled = true;
            ShowIndicator(false);
            
            if (isActive)
            {
                
                // This popup's close button, OnClose_Clicked, opens the chat.
                popupNeedAssistence.IsVisible = true;
            }
            else
            {
                if (Settings.HasErrorService)
                    PopupError.Text = Settings.MessageErrorservice;

                PopupError.IsVisible = true;
            }
            
        }

        async void Response_Clicked(object sender, EventArgs e)
        {
            // Empty or whitespace-only input does nothing.
            if (!string.IsNullOrWhiteSpace(txtResponse.Text))
            {
                try
                {
                    btnResponse.IsEnabled = false;

                    var content = txtResponse.Text;
                    txtResponse.Text = string.Empty;

                    ChatServices chatServices = new ChatServices();
                    // The response is prefixed with a localized label and a space; for example,
                    // typing "On my way" sends the label followed by " On my way".
                    var message = $"{AppResources.chatTaskResponse} {content}";
                    var send = await chatServices.SendMessage(message, idTask);

                    btnResponse.IsEnabled = true;

                    if (send)
                    {
                        SignalRService signalR = new SignalRService();
                        var groupChatName = SignalRService.GetGroupChatName(idPlan, idTask);
                        // Once the message is stored, it is broadcast to the task's group and the
                        // chat page opens.
                        await signalR.SendMessageGroupAsync(groupChatName, Settings.UserName, message, DateTime.Now);

                        RootPage.IsPresented = false;
                        await RootPage.Detail.Navigation.PushAsync(new ChatPage(idTask, idPlan, TaskName));
                    }
                    else
                    {
                        if (Settings.HasErrorService)
                            PopupError.Text = Settings.MessageErrorservice;

                        btnResponse.IsEnabled = true;
                        PopupError.IsVisible = true;
                    }
                }
                catch(BaseServicesException)
                {
                    btnResponse.IsEnabled = true;
                    PopupError.IsVisible = true;
                }
                catch
                {
                    PopupError.Text = Settings.MessageErrorservice;
                    btnResponse.IsEnabled = true;
                    PopupError.IsVisible = true;
                }
            }
        }

        async void ViewUsers_Tapped(object sender, EventArgs e)
        {
            if (activeTaskViewModel.GroupList != null)
            {
                RootPage.IsPresented = false;

                // Passes the assigned user list and the current task name to the users page.
                await RootPage.Detail.Navigation.PushAsync(new ViewUsersPage(activeTaskViewModel.AssignedUserList, TaskName));
            }
        }

        /// <summary>
        /// Closes the assistance confirmation and goes straight to the task chat.
        /// </summary>
        async void OnClose_Clicked(object sender, EventArgs e)
        {
            popupNeedAssistence.IsVisible = false;

            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new ChatPage(idTask, idPlan, TaskName));
        }
        void ViewMap_Tapped(object sender, EventArgs e)
        {
            // Opens an external map app at the coordinates stored by DetailsTask.
            MapsHelper.ExecuteMapApp(latitude, longitude);
        }

        /// <summary>
        /// Shows or hides the busy overlay: the spinner and the layout that holds it always change
        /// together.
        /// </summary>
        private void ShowIndicator(bool show)
        {
            activityIndicator.IsRunning = show;
            activityIndicatorLayout.IsVisible = show;
        }
    }
}
