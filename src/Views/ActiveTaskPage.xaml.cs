/*
 * Shows one active plan task and lets the user start or complete it, edit or delete its map
 * location, and open its chat, history, users and documents. DoInitialize loads the task through
 * LoadTaskAsync, which fetches the view model, binds it, builds the repetition text and then calls
 * DetailsTask to place the map's single pin. A one-second timer then keeps the running time
 * current and reloads while the task is in progress. During location editing, isEditing pauses
 * those reloads and OnMapClicked moves the pin and the shared latitude/longitude, which
 * SaveLocation later sends as a "lat,lon" string. PopupError reports every start, complete and
 * location result, and its close action decides whether to reload or leave the page.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Business;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.ManageTaskUsers;
using zenvevan.Views.Tasks;
using zenvevan.Views.Tasks.Active;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveTaskPage : BaseContentPage
    {
        #region Variables
        /// <summary>
        /// Uses an `as` cast, so this is null when the app's main page is not a MainPage; every
        /// navigation below goes through RootPage.Detail.Navigation.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        private string taskName;
        /// <summary>
        /// These wrappers raise a property change only when the value actually differs; TaskName
        /// compares ordinally, so a change in case alone counts as a change.
        /// </summary>
        private string TaskName { get => taskName; set { if (string.Equals(taskName, value, StringComparison.Ordinal)) return; taskName = value; OnPropertyChanged("TaskName"); } }
        private int idTask;
        private int IdTask { get => idTask; set { if (idTask == value) return; idTask = value; OnPropertyChanged("IdTask"); } }
        private int idPlan;
        private int IdPlan { get => idPlan; set { if (idPlan == value) return; idPlan = value; OnPropertyChanged("IdPlan"); } }
        private bool chatEnabled;
        /// <summary>
        /// Set by LoadTaskAsync to true only when the task State is 2 or 3.
        /// </summary>
        private bool ChatEnabled { get => chatEnabled; set { if (chatEnabled == value) return; chatEnabled = value; OnPropertyChanged("ChatEnabled"); } }
        /// <summary>
        /// Current pin coordinates, filled by DetailsTask from the task, the device's last known
        /// location or default constants, and overwritten by map taps while editing.
        /// </summary>
        private double latitude;
        private double longitude;
        /// <summary>
        /// True from EditLocation_Tapped until a cancel or a successful delete; while true the
        /// timer does not reload, so a picked position is not reset by DetailsTask.
        /// </summary>
        private bool isEditing;
        private bool startedTask;
        private bool doneTask;
        private TaskServices taskService;
        private ActiveTaskForTaskViewViewModel activeTaskViewModel;
        /// <summary>
        /// The only pin this page places: DetailsTask removes the previous one before adding a new
        /// one, and OnMapClicked moves it in place.
        /// </summary>
        private Pin pin;
        /// <summary>
        /// Generation counter shared by DoInitialize and OnDisappearing. Example: the first
        /// DoInitialize captures version 1; OnDisappearing raises it to 2, so on its next tick that
        /// timer sees 1 != 2, returns false and stops.
        /// </summary>
        private int timerVersion;
        #endregion

        #region Constructor
        public ActiveTaskPage(int idPlan, int idTask, string taskName)
        {
            InitializeComponent();
            // Item templates for the user photos and file lists are set in code, before any
            // binding context is assigned.
            BindableLayout.SetItemTemplate(slyUsers, CreateProfilePhotoTemplate());
            BindableLayout.SetItemTemplate(slyListFiles, CreateFileTemplate());
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;
            IdPlan = idPlan;
            IdTask = idTask;
            // IdTask and IdPlan are passed to chat, history and the service calls; TaskName is
            // later replaced by the name the server returns.
            TaskName = taskName;

            // On iOS the map container starts visible; LoadTaskAsync then sets it according to
            // whether the task has a location.
            if (Device.RuntimePlatform == Device.iOS)
                ViewMap_iOS.IsVisible = true;

            lblTaskName.Text = taskName;

            // Runs after the result popup closes. When the service reports no network and a
            // service error is flagged, the flag is cleared and this page is removed from the
            // stack. When online after a start or completion, the task is reloaded.
            PopupError.PostCloseAction = async () =>
            {
                if (!taskService.RequestCurrentNetworkState())
                {
                    if (Settings.HasErrorService)
                    {
                        Settings.HasErrorService = false;
                        RootPage.Detail.Navigation.RemovePage(this); // Si se detecta un error de servicio, se elimina la página del stack de navegación
                    }
                }
                else if (startedTask || doneTask) // Recarga de página luego de iniciar o terminar la tarea
                {
                    if (taskService.RequestCurrentNetworkState())
                    {
                        await LoadTaskAsync();
                    }
                }
            };
        }
        #endregion

        #region Events
        protected override async Task DoInitialize()
        {
            // Incrementing before the load invalidates any timer started by an earlier
            // DoInitialize call.
            var version = ++timerVersion;
            await LoadTaskAsync();
            // The task is polled every second until the page disappears or a later DoInitialize
            // call starts a newer timer. Data is reloaded only when the task is in progress, its
            // displayed running time changes and its location is not being edited.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (version != timerVersion)
                    return false;
                // State is cast to PlanTaskStatus, so only tasks in progress tick; others just
                // keep the timer alive.
                if (activeTaskViewModel != null && (PlanTaskStatus)activeTaskViewModel.State == PlanTaskStatus.InProgress)
                {
                    string previousTime = activeTaskViewModel.ActiveTimeLabel;
                    activeTaskViewModel.ActiveTimeUpdate();
                    // The label is compared before and after ActiveTimeUpdate, so a reload happens
                    // only when the displayed time text changes, not on every tick.
                    if (previousTime != activeTaskViewModel.ActiveTimeLabel && !isEditing) // Refresh active task data when active time changes
                    {
                        // The reload is sent back to the main thread because LoadTaskAsync updates
                        // UI controls and the binding context.
                        Task.Factory.StartNew(() =>
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await LoadTaskAsync();
                            });
                        });
                    }
                }

                // The only false return is the stale-version check above, so the timer otherwise
                // runs for as long as this page's version is current.
                return true; // True = Repeat again, False = Stop the timer
            });
        }

        protected override void OnDisappearing()
        {
            // Bumping the counter makes the running timer stop on its next tick.
            timerVersion++;
            base.OnDisappearing();
        }


        private async void ViewChat_Tapped(object sender, EventArgs e)
        {
            // Closes the flyout menu before pushing the next page.
            RootPage.IsPresented = false;

            await RootPage.Detail.Navigation.PushAsync(new ChatPage(IdTask, IdPlan, TaskName));
        }

        private async void ViewHistory_Tapped(object sender, EventArgs e)
        {
            // History needs a connection; offline, the shared popup shows the offline message
            // instead.
            if (!taskService.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
            }
            else
            {
                // Navigation happens only once a loaded task has a group list.
                if (activeTaskViewModel.GroupList != null)
                {
                    RootPage.IsPresented = false;
                    await RootPage.Detail.Navigation.PushAsync(new HistoryTaskPage(IdTask, IdPlan, TaskName));
                }
            }
        }

        private void StartTask_Clicked(object sender, EventArgs e)
        {
            popupActivateTask.IsVisible = true;
        }

        private async void OnOkActivated_Clicked(object sender, EventArgs e)
        {
            popupActivateTask.IsVisible = false;
            activityIndicator.IsRunning = true;

            // A new service instance is used for the call. The popup text is chosen here and shown
            // at the end; on failure, the service's own message is used only if HasErrorService is
            // set.
            taskService = new TaskServices();
            if (await taskService.StartTaskAsync(IdTask))
            {
                startedTask = true;
                PopupError.Text = AppResources.taskStartSucesful;
            }
            else
            {
                if (Settings.HasErrorService) // Se verifica si es un error del servicio o del webAPI
                {
                    PopupError.Text = Settings.MessageErrorservice;
                }
                else
                {
                    PopupError.Text = AppResources.MessageGenericError;
                }
            }
            // Reloads after the attempt, successful or not, so the displayed state and buttons
            // follow the server.
            LoadTaskAsync();

            activityIndicator.IsRunning = false;
            PopupError.IsVisible = true;
        }

        private void OnCancelActivated_Clicked(object sender, EventArgs e)
        {
            popupActivateTask.IsVisible = false;
        }

        private void DoneTask_Clicked(object sender, EventArgs e)
        {
            popupDoneTask.IsVisible = true;
        }

        private async void OnOkDoneTask(object sender, EventArgs e)
        {
            popupDoneTask.IsVisible = false;
            activityIndicator.IsRunning = true;

            taskService = new TaskServices();
            // Completion needs both ids. No reload happens here; setting doneTask makes the
            // popup's close action reload instead.
            if (await taskService.CompleteTaskAsync(IdTask, IdPlan))
            {
                doneTask = true;
                PopupError.Text = AppResources.taskDoneSucesful;
            }
            else
            {
                if (Settings.HasErrorService) // Se verifica si es un error del servicio o del webAPI
                {
                    PopupError.Text = Settings.MessageErrorservice;
                }
                else
                {
                    PopupError.Text = AppResources.MessageGenericError;
                }
            }

            activityIndicator.IsRunning = false;
            PopupError.IsVisible = true;
        }

        private void btnCancelDoneTask(object sender, EventArgs e)
        {
            popupDoneTask.IsVisible = false;
        }

        private void EditLocation_Tapped(object sender, EventArgs e)
        {
            // Enters edit mode: pauses timer reloads, swaps the edit and cancel labels and shows
            // the map even when the task has no location yet.
            isEditing = true;

            lblEditLocation.IsVisible = false;
            lblCancelEditLocation.IsVisible = true;
            // Delete is offered only when the task already has a stored location.
            btnDeleteLocation.IsVisible = activeTaskViewModel.HasLocation;
            btnConfirmChange.IsVisible = true;
            lblNewAddressError.IsVisible = false;

            SpaceMap.IsVisible = true;
            ViewMap_iOS.IsVisible = true;
            MapArea.IsVisible = true;

            // Tapping the map moves the pin only while subscribed; cancel, delete and a successful
            // save unsubscribe again.
            MapTask.MapClicked += OnMapClicked;
            SpaceMap.IsVisible = true;
        }

        private async void CancelLocationEdit_Tappe(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            isEditing = false;

            lblEditLocation.IsVisible = true;
            lblCancelEditLocation.IsVisible = false;
            btnDeleteLocation.IsVisible = false;
            btnConfirmChange.IsVisible = false;
            lblNewAddressError.IsVisible = false;

            // Map visibility is restored from the stored location, not from any taps made while
            // editing.
            if (activeTaskViewModel.HasLocation)
            {
                MapArea.IsVisible = true;
                SpaceMap.IsVisible = true;
                ViewMap_iOS.IsVisible = true;
            }
            else
            {
                SpaceMap.IsVisible = false;
                ViewMap_iOS.IsVisible = false;
                MapArea.IsVisible = false;
            }

            MapTask.MapClicked -= OnMapClicked;
            // DetailsTask resets latitude, longitude and the pin to the saved or fallback
            // position, discarding unsaved taps.
            await DetailsTask();

            activityIndicator.IsRunning = false;
        }

        private void OnMapClicked(object sender, Xamarin.Forms.Maps.MapClickedEventArgs e)
        {
            latitude = e.Position.Latitude;
            longitude = e.Position.Longitude;
            // Only the pin moves; the map is not recentred on the tap.
            pin.Position = new Xamarin.Forms.Maps.Position(latitude, longitude);
        }

        private void ConfirmChange_Clicked(object sender, EventArgs e)
        {
            PopupEditMap.IsVisible = true;

            // A "." decimal separator keeps the coordinates culture-independent, e.g. 19.43 and
            // -99.13 become "19.43,-99.13"; a comma decimal separator would clash with the comma
            // between the pair.
            var nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            LabelCoordinates.Text = latitude.ToString(nfi) + "," + longitude.ToString(nfi);
        }

        private void DeleteChange_Clicked(object sender, EventArgs e)
        {
            // The returned task is discarded; DeleteLocation runs on the main thread because it
            // changes controls.
            _ = MainThread.InvokeOnMainThreadAsync(() => DeleteLocation());
        }

        private async Task DeleteLocation()
        {
            activityIndicator.IsRunning = true;
            btnConfirmChange.IsVisible = false;
            btnDeleteLocation.IsVisible = false;

            MapTask.MapClicked -= OnMapClicked;
            // A model with neither Location nor Coordinates set is sent, which this page uses to
            // remove the task's location.
            TaskUpdateLocationModel task = new TaskUpdateLocationModel();

            if (await taskService.UpdateActiveTaskLocationAsync(activeTaskViewModel.Id, task, DateTime.Now))
            {
                lblEditLocation.IsVisible = true;
                lblCancelEditLocation.IsVisible = false;

                await LoadTaskAsync();
                // Edit mode ends only after the update and reload succeed; on failure the popup is
                // shown and isEditing stays true.
                isEditing = false;
            }
            else
            {
                if (Settings.HasErrorService)
                {
                    PopupError.Text = Settings.MessageErrorservice;
                }

                PopupError.IsVisible = true;
            }

            activityIndicator.IsRunning = false;
        }

        private void SaveNewLocation(object sender, EventArgs e)
        {
            _ = MainThread.InvokeOnMainThreadAsync(() => SaveLocation());
        }

        private async Task SaveLocation()
        {
            // An address is required: empty or whitespace text shows the inline error and leaves
            // the edit popup open without any call.
            if (!string.IsNullOrWhiteSpace(LabelNewAddress.Text))
            {
                activityIndicator.IsRunning = true;

                lblNewAddressError.IsVisible = false;
                PopupEditMap.IsVisible = false;

                taskService = new TaskServices();

                TaskUpdateLocationModel taskUpdateLocationModel = new TaskUpdateLocationModel();
                taskUpdateLocationModel.Location = LabelNewAddress.Text;

                var nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";

                // Uses the last tapped position, or the one DetailsTask set if the map was not
                // tapped, with the same "." format as ConfirmChange_Clicked.
                taskUpdateLocationModel.Coordinates = latitude.ToString(nfi) + "," + longitude.ToString(nfi);

                if (await taskService.UpdateActiveTaskLocationAsync(activeTaskViewModel.Id, taskUpdateLocationModel, DateTime.Now))
                {
                    // On success, taps stop moving the pin, and the reload rebuilds the pin from
                    // the server data.
                    MapTask.MapClicked -= OnMapClicked;
                    lblNoLocation.IsVisible = false;
                    btnConfirmChange.IsVisible = false;
                    btnDeleteLocation.IsVisible = false;

                    await LoadTaskAsync();
                }
                else
                {
                    if (Settings.HasErrorService)
                    {
                        PopupError.Text = Settings.MessageErrorservice;
                    }
                    else
                    {
                        PopupError.Text = AppResources.MessageGenericError;
                    }
                    PopupError.IsVisible = true;
                }
            }
            else
            {
                lblNewAddressError.IsVisible = true;
            }

            activityIndicator.IsRunning = false;
        }

        private void CancelNewLocation(object sender, EventArgs e)
        {
            PopupEditMap.IsVisible = false;
        }

        private async void ViewUsers_Tapped(object sender, EventArgs e)
        {
            if (activeTaskViewModel.GroupList != null)
            {
                RootPage.IsPresented = false;
                bool IsEditable = true;
                // Users are editable unless the state is Terminada or an EndTime exists; editable
                // tasks open ManageUsersPage with PlanStatus.Active, others a read-only list of
                // assigned users.
                if (activeTaskViewModel.State == TaskState.Terminada || activeTaskViewModel.EndTime != null)
                {
                    IsEditable = false;
                }

                if (IsEditable)
                {
                    await RootPage.Detail.Navigation.PushAsync(
                         new ManageUsersPage(
                             activeTaskViewModel.Name,
                             activeTaskViewModel.Id,
                             PlanStatus.Active
                             )
                         );
                }
                else
                {
                    await RootPage.Detail.Navigation.PushAsync(new ViewUsersPage(activeTaskViewModel.AssignedUserList, TaskName));
                }
            }
        }

        private async void ViewAllDocs_Tapped(object sender, EventArgs e)
        {
            // The documents page takes its task id and active flag from Settings, so both are set
            // before the push.
            Settings.IdTaskForDocs = IdTask;
            Settings.IsActiveTask = true;
            await RootPage.Detail.Navigation.PushAsync(new TaskDocumentsPage()
            {
                Title = activeTaskViewModel.Name
            });
        }
        #endregion

        #region Methods
        private async Task LoadTaskAsync()
        {
            // Any exception from the fetch, parsing or map update is caught below, where it hides
            // the indicator and shows PopupError.
            activityIndicator.IsRunning = true;

            try
            {
                taskService = new TaskServices();

                // Replaces the view model the timer reads, so the next tick compares against fresh
                // data.
                activeTaskViewModel = await taskService.GetTaskById<ActiveTaskForTaskViewViewModel>(IdTask);
                lblTaskName.Text = activeTaskViewModel.Name;
                TaskName = activeTaskViewModel.Name;

                ChatEnabled = (activeTaskViewModel.State == 2) || (activeTaskViewModel.State == 3);

                // Swapping BindingContext rebinds every XAML binding to the new view model.
                BindingContext = activeTaskViewModel;

                // Computes the time label at once, so the timer's first comparison starts from the
                // current value.
                activeTaskViewModel.ActiveTimeUpdate();

                // Resets the edit controls to view mode; the timer does not call this while
                // editing, and delete and save call it only after success.
                lblEditLocation.IsVisible = true;
                lblCancelEditLocation.IsVisible = false;
                btnConfirmChange.IsVisible = false;
                btnDeleteLocation.IsVisible = false;

                // Must run before DocumentsToShow is read, which it presumably fills or trims.
                activeTaskViewModel.SetMaxAmountOfDocuments();

                // The null-conditional makes a null list count as empty, hiding the files section
                // and its separator.
                bool Any = activeTaskViewModel.DocumentsToShow?.Count > 0;
                slyViewFiles.IsVisible = Any;
                slyListFiles.IsVisible = Any;
                bvwDocsSeparator.IsVisible = Any;

                if (!string.IsNullOrEmpty(activeTaskViewModel.Periodicity))
                {
                    StringBuilder repeatDays = new StringBuilder();
                    // Periodicity is a comma-separated list of numbers, each cast to a day enum,
                    // with Spanish names when the language or culture is Spanish. Example: "1,3"
                    // appends two day names, each followed by ", ". A non-numeric entry makes
                    // int.Parse throw, which the catch handles.
                    foreach (var day in activeTaskViewModel.Periodicity.Split(','))
                    {
                        if (Settings.DefaultLanguaje == ApiConstants.LanguajeEs || Settings.DefaultCulture == ApiConstants.CultureEs)
                        {
                            repeatDays.Append($"{(PeriodicityDayEs)int.Parse(day)}, ");
                        }
                        else
                        {
                            repeatDays.Append($"{(PeriodicityDayEn)int.Parse(day)}, ");
                        }
                    }
                    // Split returns at least one element, so at least one ", " was appended and
                    // trimming two characters cannot underflow.
                    repeatDays.Length -= 2; // Remover últimos dos caracteres ", "

                    var atTime = string.Empty;
                    // Repetitive instances show the schedule formatted with the short hours
                    // format, other repetitive tasks the RepeatAt text, and non-repetitive tasks
                    // an empty time.
                    if (activeTaskViewModel.Repetitive)
                    {
                        if (activeTaskViewModel.RepetitiveInstance)
                        {
                            atTime = activeTaskViewModel.Schedule?.ToString(ApiConstants.ShortHoursFormat);
                        }
                        else
                        {
                            atTime = activeTaskViewModel.RepeatAt;
                        }
                    }

                    repetionDayslbl.Text = string.Format(AppResources.X1AtX2, repeatDays, atTime); // Ej. "Lunes y Miércoles a las 12:00PM"

                    // The description wording depends on whether this instance has already been
                    // activated; the culture for the date follows the same Spanish/English rule as
                    // the day names.
                    if (activeTaskViewModel.Schedule != null)
                    {
                        var culture = (Settings.DefaultLanguaje == ApiConstants.LanguajeEs || Settings.DefaultCulture == ApiConstants.CultureEs) ?
                            CultureInfo.CreateSpecificCulture(ApiConstants.CultureEs) : CultureInfo.CreateSpecificCulture(ApiConstants.CultureEn);

                        if (activeTaskViewModel.RepetitiveInstance)
                        {
                            repetionDaysDescriptionlbl.Text = activeTaskViewModel.ActivationTime != null ?
                                activeTaskViewModel.Schedule.TranslateDate(AppResources.ThisTaskWasActivatedOnXAtX, culture) :
                                activeTaskViewModel.Schedule.TranslateDate(AppResources.ThisTaskWillActivateOnXAtX, culture);
                        }
                        else
                            repetionDaysDescriptionlbl.Text = activeTaskViewModel.Schedule.TranslateDate(AppResources.RepetitionWillActivateOnXAtX, culture);
                    }
                    else
                        repetionDaysDescriptionlbl.Text = string.Empty;
                }

                // Runs before the visibility switch, so the pin and region are set before the map
                // is shown.
                await DetailsTask();


                if (activeTaskViewModel.HasLocation)
                {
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

                activityIndicator.IsRunning = false;
            }
            catch (Exception)
            {
                activityIndicator.IsRunning = false;
                PopupError.IsVisible = true;
            }
        }

        public async Task DetailsTask()
        {
            // HasLocation is taken to mean Latitude and Longitude have values, since .Value is
            // read directly.
            if (activeTaskViewModel.HasLocation)
            {
                latitude = activeTaskViewModel.Latitude.Value;
                longitude = activeTaskViewModel.Longitude.Value;
            }
            else
            {
                // Without a stored location, the map falls back to the device's last known
                // location, then to default constants.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    latitude = location.Latitude;
                    longitude = location.Longitude;
                }
                else
                {
                    latitude = ApiConstants.DefaultLatitude;
                    longitude = ApiConstants.DefaultLongitude;
                }
            }

            // The old pin is removed before a new one is created, so repeated loads keep a single
            // pin on the map.
            MapTask.Pins.Remove(pin);
            string address = activeTaskViewModel.Location;

            // Mueve el centro del mapa a donde indica la ubicación en el pin
            MapTask.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Xamarin.Forms.Maps.Distance.FromMiles(1)));

            // The pin has an empty label and takes its address text from the task's Location.
            pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(latitude, longitude),
                Label = "",
                Address = address
            };
            MapTask.Pins.Add(pin);
        }
        #endregion
    }
}
