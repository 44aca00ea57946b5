using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationInboxPage : BaseContentPage
    {
        private readonly NotificationInboxViewModel notificationInboxViewModel;
        public NotificationInboxPage()
        {
            InitializeComponent();

            // Forcerefresh needed to get new Notifications when re-opening page.
            ForceRefreshOnAppearing = true;

            // The view model gets this page, so it must be built after InitializeComponent; each
            // page instance owns its own view model and service instances.
            notificationInboxViewModel = new NotificationInboxViewModel(new NotifyServices(), new TaskServices(), this);
            BindingContext = notificationInboxViewModel;
        }

        /// <summary>
        /// Runs on appearing; with ForceRefreshOnAppearing set, notifications reload every time the
        /// page is shown.
        /// </summary>
        protected override async Task DoInitialize()
        {
            await notificationInboxViewModel.LoadNotifications();
        }
    }
}
