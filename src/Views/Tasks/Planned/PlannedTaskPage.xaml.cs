/*
 * Shows one planned task and lets the user change its location and description. Loading goes from
 * DoInitialize through LoadTaskAsync, which fetches the task view model, binds it, places the map
 * pin through DetailsTask, and sets which sections are visible. Location editing is a sequence.
 * EditLocation_Tapped hooks map clicks. Each click moves the shared pin and the latitude and
 * longitude fields. ConfirmChange_Clicked opens a popup with those coordinates, and SaveLocation
 * sends them and reloads. Cancel and delete both unhook the map handler and redraw the pin from
 * task data. The view model, task service, pin, coordinates and isEditing flag are shared state
 * read by most handlers.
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
using zenvevan.Views.CustomControls;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System;

namespace zenvevan.Views.Tasks.Planned
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlannedTaskPage : BaseContentPage
    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// Backing field for TaskName. It starts as the name passed to the constructor and is
        /// replaced by the server's name after loading.
        /// </summary>
        string _taskName;
        private string TaskName
        {
            get { return _taskName; }
            set
            {
                // Ordinal comparison means a change notification is raised only when the text
                // really differs, including case.
                if (String.Equals(_taskName, value, StringComparison.Ordinal))
                    return;
                _taskName = value;
                OnPropertyChanged("TaskName");
            }
        }

        int _idTask;
        private int IdTask
        {
            get { return _idTask; }
            set
            {
                if (_idTask == value)
                    return;
                _idTask = value;
                OnPropertyChanged("IdTask");
            }
        }

        int _idPlan;
        private int IdPlan
        {
            get { return _idPlan; }
            set
            {
                if (_idPlan == value)
                    return;
                _idPlan = value;
                OnPropertyChanged("IdPlan");
            }
        }

        /// <summary>
        /// Current map centre and pin position. They are set by DetailsTask and moved by map clicks
        /// while editing. They are then read when confirming, saving and opening the external maps
        /// app.
        /// </summary>
        double latitude = 0.0;
        double longitude = 0.0;
        /// <summary>
        /// True from EditLocation_Tapped until the edit is cancelled or a save succeeds. While it
        /// is true, map taps place the pin instead of opening the maps app.
        /// </summary>
        bool isEditing = false;

        TaskServices taskService;

        PlannedTaskViewModel plannedTaskViewModel;

        Pin pin;

        public PlannedTaskPage(int idPlan, int idTask, string taskName)
        {
            InitializeComponent();
            // The tag, user and file lists get their item templates here, before any data is
            // bound.
            BindableLayout.SetItemTemplate(slyTags, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetItemTemplate(slyUsers, new DataTemplate(LoadProfilePhotoTemplate));
            BindableLayout.SetItemTemplate(slyListFiles, new DataTemplate(LoadFileTemplate));
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;
            IdTask = idTask;
            IdPlan = idPlan;
            TaskName = taskName;
            lblTaskName.Text = taskName;
            // On iOS the map view starts visible. LoadTaskAsync later sets it to match whether the
            // task has a location.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ViewMap_iOS.IsVisible = true;
            }
        }

        protected override async Task DoInitialize()
        {
            await LoadTaskAsync();
        }

        private async Task LoadTaskAsync()
        {
            activityIndicator.IsRunning = true;
            try
            {
                taskService = new TaskServices();
                plannedTaskViewModel = new PlannedTaskViewModel();
                // The empty view model created just above is replaced by the one the service
                // returns.
                plannedTaskViewModel = await taskService.GetPlannedTaskById(IdTask);

                lblTaskName.Text = plannedTaskViewModel.Name;
                TaskName = plannedTaskViewModel.Name;

                // Binding the whole page to the fetched model lets the XAML bindings fill the
                // remaining fields.
                BindingContext = plannedTaskViewModel;

                // The pin must exist before any edit starts, because OnMapClicked moves it without
                // creating it.
                await DetailsTask();

                // These four lines reset the edit controls to the non-editing state. This matters
                // when the page reloads after a save or delete.
                lblEditLocation.IsVisible = true;
                lblCancelEditLocation.IsVisible = false;
                btnConfirmChange.IsVisible = false;
                btnDeleteLocation.IsVisible = false;

                // This is called before DocumentsToShow is read. If the list is null, the
                // null-conditional comparison gives false, so a null list hides the documents
                // section just like an empty one.
                plannedTaskViewModel.SetMaxAmountOfDocuments();

                var hasDocs = plannedTaskViewModel.DocumentsToShow?.Count > 0;
                slyViewFiles.IsVisible = hasDocs;
                slyListFiles.IsVisible = hasDocs;
                bvwDocsSeparator.IsVisible = hasDocs;

                if (plannedTaskViewModel.HasLocation)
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

                if (plannedTaskViewModel.CompletionTime > 0)
                {
                    // The resource culture is set first so that the label text comes out in the
                    // user's configured language.
                    AppResources.Culture = Core.Helpers.Settings.CultureInfo;
                    lblActiveTimeLabel.Text = AppResources.lblToComplete;
                    lblActiveTime.Text = plannedTaskViewModel.CompletionTimeStr;
                }

                if (!string.IsNullOrEmpty(plannedTaskViewModel.Periodicity))
                {
                    StringBuilder sb = new StringBuilder();
                    // Periodicity is a comma-separated list of day numbers. If any entry is not an
                    // integer, int.Parse throws and the catch below shows the error popup.
                    string[] days = plannedTaskViewModel.Periodicity.Split(',');

                    foreach (string day in days)
                    {
                        // Spanish day names are used when either the language or the culture
                        // setting matches the Spanish constant. Otherwise the English day enum is
                        // used.
                        if (Core.Helpers.Settings.DefaultLanguaje == ApiConstants.LanguajeEs || Core.Helpers.Settings.DefaultCulture == ApiConstants.CultureEs)
                        {
                            sb.Append($"{(PeriodicityDayEs)int.Parse(day)}, ");
                        }
                        else
                        {
                            sb.Append($"{(PeriodicityDayEn)int.Parse(day)}, ");
                        }
                    }
                    // This drops the trailing ", ". For example, "1,3" builds "A, B, " from the
                    // enum names for 1 and 3, and trimming leaves "A, B".
                    sb.Length -= 2;
                    string hour = string.Empty;
                    if (plannedTaskViewModel.Repetitive)
                    {
                        // The hour is only filled for repetitive tasks. It comes from the
                        // formatted Schedule when RepetitiveInstance is set, otherwise from
                        // RepeatAt. For non-repetitive tasks it stays empty.
                        hour = plannedTaskViewModel.RepetitiveInstance ? plannedTaskViewModel.Schedule?.ToString(ApiConstants.ShortHoursFormat) : plannedTaskViewModel.RepeatAt;
                    }
                    repetionDayslbl.Text = string.Format(AppResources.X1AtX2, sb, hour);
                }

                activityIndicator.IsRunning = false;
            }
            catch
            {
                // Any failure while loading, such as a service error or bad periodicity data,
                // stops the spinner and shows the error popup.
                activityIndicator.IsRunning = false;
                PopupError.IsVisible = true;
            }
        }

        public async Task DetailsTask()
        {
            string locationAux;

            // HasLocation is treated as the guard for reading the nullable coordinates with Value.
            if (plannedTaskViewModel.HasLocation)
            {
                latitude = plannedTaskViewModel.Latitude.Value;
                longitude = plannedTaskViewModel.Longitude.Value;
            }
            else
            {
                // With no task location, the map is centred on the device's last known position.
                // If that is unavailable, it falls back to the default coordinates. These
                // coordinates are also where a new location starts.
                Location location = await Geolocation.GetLastKnownLocationAsync();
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

            locationAux = plannedTaskViewModel.Location;

            // The previous pin is removed first, so repeated calls from reloads and cancelled
            // edits leave a single pin on the map.
            MapTask.Pins.Remove(pin);
            // The visible region is centred on the coordinates with a one-mile radius.
            MapTask.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(latitude, longitude), Distance.FromMiles(1.0)));
            pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(latitude, longitude),
                Label = "",
                Address = locationAux
            };
            MapTask.Pins.Add(pin);
        }

        private async void ViewAllDocs_Tapped(object sender, EventArgs e)
        {
            // The documents page gets the task id and the planned (not active) flag through shared
            // settings, not through its constructor.
            Core.Helpers.Settings.IdTaskForDocs = IdTask;
            Core.Helpers.Settings.IsActiveTask = false;
            await RootPage.Detail.Navigation.PushAsync(new TaskDocumentsPage
            {
                Title = plannedTaskViewModel.Name
            });
        }

        private async void ViewHistory_Tapped(object sender, EventArgs e)
        {
            // History needs the network. When offline, the offline message replaces the popup text
            // and no navigation happens.
            if (!taskService.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;
            }

            // The root page's side menu is closed before the history page is pushed.
            RootPage.IsPresented = false;

            await RootPage.Detail.Navigation.PushAsync(new HistoryPlannedTaskPage(IdTask, IdPlan, new List<GroupViewModel>(), TaskName, true));
        }

        private void EditLocation_Tapped(object sender, EventArgs e)
        {
            isEditing = true;
            lblEditLocation.IsVisible = false;
            lblCancelEditLocation.IsVisible = true;
            // The delete button is offered only when there is a saved location to remove.
            btnDeleteLocation.IsVisible = plannedTaskViewModel.HasLocation;
            btnConfirmChange.IsVisible = true;
            lblNewAddressError.IsVisible = false;
            SpaceMap.IsVisible = true;
            ViewMap_iOS.IsVisible = true;
            MapArea.IsVisible = true;
            // From now on, taps on the map move the pin. Cancel, delete and a successful save each
            // unsubscribe this handler.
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
            if (plannedTaskViewModel.HasLocation)
            {
                SpaceMap.IsVisible = true;
                ViewMap_iOS.IsVisible = true;
                MapArea.IsVisible = true;
            }
            else
            {
                SpaceMap.IsVisible = false;
                ViewMap_iOS.IsVisible = false;
                MapArea.IsVisible = false;
            }

            // Unsubscribing and then calling DetailsTask discards any clicked position. The pin
            // goes back to the stored location, or to the device or default position.
            MapTask.MapClicked -= OnMapClicked;

            await DetailsTask();

            activityIndicator.IsRunning = false;
        }

        void OnMapClicked(object sender, MapClickedEventArgs e)
        {
            latitude = e.Position.Latitude;
            longitude = e.Position.Longitude;
            // Only the existing pin is moved. The map region is left where it is.
            pin.Position = new Position(latitude, longitude);
        }

        private void ConfirmChange_Clicked(object sender, EventArgs e)
        {
            PopupEditMap.IsVisible = true;
            AppResources.Culture = Core.Helpers.Settings.CultureInfo;
            LabelNewAddress.Placeholder = AppResources.lblNewLocation;
            // The popup shows the coordinates as they currently stand after any map clicks.
            LabelCoordinates.Text = $"{latitude},{longitude}";
        }

        private void DeleteChange_Clicked(object sender, EventArgs e)
        {
            // The delete runs on the main thread because it changes controls and the map.
            MainThread.InvokeOnMainThreadAsync(DeleteLocation);
        }

        private async Task DeleteLocation()
        {
            activityIndicator.IsRunning = true;
            btnConfirmChange.IsVisible = false;
            btnDeleteLocation.IsVisible = false;
            MapTask.MapClicked -= OnMapClicked;
            // An update model with no Location or Coordinates assigned is what this page sends to
            // remove the location.
            TaskUpdateLocationModel taskLocation = new TaskUpdateLocationModel();
            if (await taskService.UpdatePlanedTaskLocationAsync(plannedTaskViewModel.Id, taskLocation))
            {
                lblEditLocation.IsVisible = true;
                lblCancelEditLocation.IsVisible = false;

                // After the location is removed, the task is reloaded so the map, labels and edit
                // controls reflect the server data.
                await LoadTaskAsync();
                isEditing = false;
            }
            else
            {
                if (Core.Helpers.Settings.HasErrorService)
                {
                    PopupError.Text = Core.Helpers.Settings.MessageErrorservice;
                }
                PopupError.IsVisible = true;
            }
            activityIndicator.IsRunning = false;
        }

        private void SaveNewLocation(object sender, EventArgs e)
        {
            // The save runs on the main thread because it reads the entry and changes controls.
            MainThread.InvokeOnMainThreadAsync(SaveLocation);
        }

        private async Task SaveLocation()
        {
            // An empty or whitespace address keeps the popup open and shows the address error
            // instead of saving.
            if (!string.IsNullOrWhiteSpace(LabelNewAddress.Text))
            {
                activityIndicator.IsRunning = true;
                lblNewAddressError.IsVisible = false;
                PopupEditMap.IsVisible = false;
                taskService = new TaskServices();
                TaskUpdateLocationModel taskLocation = new TaskUpdateLocationModel();
                taskLocation.Location = LabelNewAddress.Text;

                // A fixed "." decimal separator keeps the pair unambiguous whatever the device
                // culture. For example, 40.5 and -3.7 become "40.5,-3.7", where the comma only
                // separates the two values.
                var format = new System.Globalization.NumberFormatInfo();
                format.NumberDecimalSeparator = ".";
                taskLocation.Coordinates = latitude.ToString(format) + "," + longitude.ToString(format);

                if (await taskService.UpdatePlanedTaskLocationAsync(plannedTaskViewModel.Id, taskLocation))
                {
                    MapTask.MapClicked -= OnMapClicked;
                    isEditing = false;

                    lblNoLocation.IsVisible = false;
                    btnConfirmChange.IsVisible = false;
                    btnDeleteLocation.IsVisible = false;

                    await LoadTaskAsync();
                }
                else
                {
                    if (Core.Helpers.Settings.HasErrorService)
                    {
                        PopupError.Text = Core.Helpers.Settings.MessageErrorservice;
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
            // Users can only be managed when the task has a group list. The task is passed with
            // the inactive plan status.
            if (plannedTaskViewModel.GroupList != null)
            {
                await RootPage.Detail.Navigation.PushAsync(
                    new Views.ManageTaskUsers.ManageUsersPage(plannedTaskViewModel.Name, plannedTaskViewModel.Id, PlanStatus.Inactive));
            }
        }

        private void EditDescription_Tapped(object sender, EventArgs e)
        {
            // The editor is filled with the current description each time it opens.
            entDescription.Text = plannedTaskViewModel.Description;
            PopupEditDescription.IsVisible = true;
        }

        private async void UpdateDescription_Clicked(object sender, EventArgs e)
        {
            // A null entry shows the notification error label and sends nothing.
            if (entDescription.Text != null)
            {
                entDescription.Text = entDescription.Text.StringToEmptyNonWhiteSpaceOrDefault();
                // The update goes ahead only while the static StringExtensions.IsEmptyOrDefault
                // flag is true. A successful update sets the flag back to false.
                if (StringExtensions.IsEmptyOrDefault)
                {
                    PopupEditDescription.IsVisible = false;
                    activityIndicator.IsRunning = true;
                    taskService = new TaskServices();
                    var result = await taskService.UpdatePlanedTaskDescriptionAsync(IdTask, entDescription.Text, DateTime.Now);
                    PopupEditDescription.IsVisible = false;
                    activityIndicator.IsRunning = false;
                    if (result)
                    {
                        // The new text is copied into the bound view model so the page shows it
                        // without a reload. The entry is then cleared for the next edit.
                        plannedTaskViewModel.Description = entDescription.Text;
                        entDescription.Text = string.Empty;
                        PopupError.Text = AppResources.MessageUpdateDescriptionOk;
                        StringExtensions.IsEmptyOrDefault = false;
                    }
                    else if (Core.Helpers.Settings.HasErrorService)
                    {
                        PopupError.Text = Core.Helpers.Settings.MessageErrorservice;
                    }
                    else
                    {
                        PopupError.Text = AppResources.MessageGenericError;
                    }
                    // The popup is shown on every outcome. On success its text is the
                    // confirmation, otherwise it is the service's message or the generic error.
                    PopupError.IsVisible = true;
                }
            }
            else
            {
                lblError.Text = AppResources.lblNotificationError;
            }
        }

        private void CancelUpdateDescription_Clicked(object sender, EventArgs e)
        {
            entDescription.Text = string.Empty;
            PopupEditDescription.IsVisible = false;
        }

        /// <summary>
        /// Waits until the alert is dismissed, then runs the callback. A null callback is skipped.
        /// </summary>
        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }

        private void ViewMap_Tapped(object sender, EventArgs e)
        {
            // While the location is being edited, tapping the map does not open the external maps
            // app, so taps can place the pin.
            if (!isEditing)
            {
                MapsHelper.ExecuteMapApp(latitude, longitude);
            }
        }
    }
}
