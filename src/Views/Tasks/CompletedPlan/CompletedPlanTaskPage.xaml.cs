/*
 * Shows the details of one task in a completed plan: the constructor stores the plan id, task id,
 * name and plan end time and wires item templates for the tags, users and files lists. DetailsTask
 * reads coordinates and an address from activeTaskViewModel, centres the map and drops a pin. The
 * tap handlers push document, history or users pages onto the detail navigation stack of the
 * application's MainPage, or open an external map app. latitude and longitude are shared state:
 * DetailsTask writes them and ViewMap_Tapped reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Core.Interfaces;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.ManageTaskUsers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Tasks.CompletedPlan
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompletedPlanTaskPage : BaseContentPage
	{
        string _taskName;
        int _idTask;
        int _idPlan;

        /// <summary>
        /// These stay 0 until DetailsTask runs, so a map tap before that opens the map app at 0, 0.
        /// </summary>
        double latitude;
        double longitude;

        TaskServices taskService = new TaskServices();

        CompletedOrCancelledTaskViewModel activeTaskViewModel;

        Pin pin;

        DateTime planEndTime;

        /// <summary>
        /// The as cast yields null when the application's main page is not a MainPage, and the
        /// handlers dereference it without a check.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        string TaskName
        {
            get { return _taskName; }
            set
            {
                // The ordinal comparison treats "Task" and "task" as different values, so a change
                // in case alone still raises a notification.
                if (string.Equals(_taskName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _taskName = value;
                OnPropertyChanged(nameof(TaskName));
            }
        }

        int IdTask
        {
            get { return _idTask; }
            set
            {
                if (_idTask == value)
                {
                    return;
                }

                _idTask = value;
                OnPropertyChanged();
            }
        }

        int IdPlan
        {
            get { return _idPlan; }
            set
            {
                if (_idPlan == value)
                {
                    return;
                }

                _idPlan = value;
                OnPropertyChanged();
            }
        }

        public CompletedPlanTaskPage(int idPlan, int idTask, string taskName, DateTime planEndTime)
        {
            // This must run first, because slyTags, slyUsers, slyListFiles and the other named
            // elements are created by it.
            InitializeComponent();
            BindableLayout.SetItemTemplate(slyTags, CreateItemTemplate());
            BindableLayout.SetItemTemplate(slyUsers, ProfilePhotoTemplate);
            BindableLayout.SetItemTemplate(slyListFiles, DocumentTemplate);

            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;
            this.planEndTime = planEndTime;

            IdPlan = idPlan;
            IdTask = idTask;
            TaskName = taskName;

            // Only iOS sets this view visible; on other platforms it keeps whatever visibility the
            // XAML gives it.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ViewMap_iOS.IsVisible = true;
            }

            lblTaskName.Text = taskName;
           
        }
       

        protected override async Task DoInitialize()
        {
        }

        public void DetailsTask()
        {
            // The coordinates are kept in fields so that ViewMap_Tapped can pass them to the map
            // app later.
            latitude = activeTaskViewModel.Latitude.Value;
            longitude = activeTaskViewModel.Longitude.Value;

            string LocationAdress = activeTaskViewModel.Location;

            // The map is centred on the task with a radius of one mile.
            MapTask.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(latitude, longitude), Distance.FromMiles(1)));

            pin = new Pin
            {
                Type = PinType.Place,
                Position = new Xamarin.Forms.Maps.Position(latitude, longitude),
                Label = "",
                Address = LocationAdress
            };

            MapTask.Pins.Add(pin);
        }

        async void ViewAllDocs_Tapped(object sender, EventArgs e)
        {
            // These settings are written before the null check, so they change even when the tap
            // then does nothing.
            Settings.IdTaskForDocs = IdTask;

            Settings.IsActiveTask = true;
            // Does nothing if the page is tapped before a task has loaded, because activeTaskViewModel
            // is still null.
            if (activeTaskViewModel == null)
            {
                return;
            }
            await RootPage.Detail.Navigation.PushAsync(new TaskDocumentsPage() { Title = activeTaskViewModel.Name });
        }
        
        async void ViewHistory_Tapped(object sender, EventArgs e)
        {
            // With no network the error popup shows the offline message and no page is pushed.
            if (!taskService.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
                return;
            }
            if (activeTaskViewModel?.GroupList == null)
            {
                return;
            }

            // The flyout is closed only after both checks pass; ViewUsers_Tapped closes it before
            // its check.
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new CompletedPlanTaskHistoryPage(IdTask, IdPlan, TaskName));
        }
        
        async void ViewUsers_Tapped(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
         
            // With no task or group list loaded, the tap does nothing, as in ViewHistory_Tapped.
            if (activeTaskViewModel?.GroupList == null)
            {
                return;
            }
            // This is the set of distinct group ids in the task's group list.
            HashSet<int> groupIdList = new HashSet<int>(activeTaskViewModel.GroupList.Select(g => g.Id));

            await RootPage.Detail.Navigation.PushAsync(new ViewUsersPage(activeTaskViewModel.AssignedUserList, TaskName));
        }

        void ViewMap_Tapped(object sender, EventArgs e)
        {
            MapsHelper.ExecuteMapApp(latitude, longitude);
        }
    }
}
