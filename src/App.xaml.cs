/*
 * Starts the app: on iOS and Android it applies the device culture, then shows a splash page that
 * receives the optional launch action. A "notification" message opens the notification inbox, or
 * restarts through the splash page when the app shell is not yet shown. A connectivity watcher
 * rebuilds the role's main page after the device comes back online. The local database is created
 * on first use and shared, and lifecycle events are passed to AppStateAwareService with the
 * current main page.
 */
using zenvevan.Core.Helpers;
using zenvevan.Core.Interfaces;
using zenvevan.Core.Services;
using zenvevan.Data;
using zenvevan.Views;
using zenvevan.Views.Notifications;
using zenvevan.Views.UserProfile;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan
{
    public partial class App : Application
    {
        private static ZenveVanDatabase database;
        /// <summary>
        /// Set whenever network access is anything other than Internet; it is cleared only when a
        /// reconnect passes the login checks below.
        /// </summary>
        private bool wentOffline;

        public App(string action = null)
        {
            // The resource culture and locale are set before InitializeComponent and before any
            // page is created.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var currentCultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                zenvevan.Resources.AppResources.Culture = currentCultureInfo;
                DependencyService.Get<ILocalize>().SetLocale(currentCultureInfo);
            }

            InitializeComponent();

            MainPage = new NavigationPage(new SplashPage(action));

            MessagingCenter.Subscribe<object, string>(this, "notification",
                (sender, args) =>
                {
                    Device.InvokeOnMainThreadAsync(async () =>
                    {
                        // Inside the shell, the inbox is pushed onto the Detail stack unless it is
                        // already the visible page; otherwise the app restarts through the splash
                        // page with the "notification" action.
                        if (Application.Current.MainPage is MasterDetailPage mainPage)
                        {
                            if (!IsPagePresented(typeof(NotificationInboxPage)))
                                await mainPage.Detail.Navigation.PushAsync(new NotificationInboxPage());
                        }
                        else
                            MainPage = new NavigationPage(new SplashPage("notification"));
                    });
                });

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Checks only the visible page: the top page when Detail is a NavigationPage, otherwise
        /// Detail itself, or MainPage outside the shell.
        /// </summary>
        private bool IsPagePresented(Type pageType)
        {
            if (Application.Current.MainPage is MasterDetailPage mainPage)
            {
                return mainPage.Detail is NavigationPage ?
                    (mainPage.Detail as NavigationPage).CurrentPage.GetType() == pageType :
                    mainPage.Detail.GetType() == pageType;
            }
            else
                return Application.Current.MainPage.GetType() == pageType;
        }

        public static ZenveVanDatabase Database
        {
            get
            {
                // Created lazily on first access, with no lock, in the MyDocuments folder.
                if (database == null)
                {
                    database = new ZenveVanDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZenveVanPlansSQLite.db3"));
                }
                return database;
            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // States such as Local or ConstrainedInternet also count as offline.
            if (e.NetworkAccess != NetworkAccess.Internet)
            {
                wentOffline = true;
                return;
            }

            if (wentOffline
                && Settings.HasLoggedIn
                && !Settings.MustChangePassword)
            {
                // The flag is cleared even when RoleId matches neither Admin nor User, in which
                // case MainPage stays as it is.
                wentOffline = false;
                Device.InvokeOnMainThreadAsync(() =>
                {
                    if (Settings.RoleId == (int)Models.Constants.Roles.Admin)
                        Application.Current.MainPage = new MainPage(null);
                    else if (Settings.RoleId == (int)Models.Constants.Roles.User)
                        Application.Current.MainPage = new UserMainPage(null);
                });
            }
        }

        public static string User = "Jordan";

        protected override async void OnStart()
        {
            await AppStateAwareService.AwareOnStartAsync(Application.Current.MainPage);
        }

        protected override async void OnSleep()
        {
            await AppStateAwareService.AwareOnSleepAsync(Application.Current.MainPage);
        }

        protected override async void OnResume()
        {
            await AppStateAwareService.AwareOnResumeAsync(Application.Current.MainPage);
        }
    }
}
