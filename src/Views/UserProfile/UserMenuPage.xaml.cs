/*
 * Builds a side menu of three entries (home, profile, notifications) and shows the signed-in
 * user's name, role and picture read from saved settings. Selecting an entry, by a tap or through
 * NavitageTo, fires the ItemSelected handler, which passes the entry's id as an int to the main
 * page's NavigateFromMenu. Logging out replaces the whole main page with a login page.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Constants;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserMenuPage : ContentPage
    {
        public ProfileViewModel ProfileModel;
        public List<HomeMenuItem> menuItems;
        /// <summary>
        /// Null whenever the app's main page is not a UserMainPage; the selection handler then does
        /// nothing.
        /// </summary>
        UserMainPage RootPage => Application.Current.MainPage as UserMainPage;
        public UserMenuPage()
        {
            // Culture is set before the header and menu titles are read, so they come out in the
            // saved language.
            zenvevan.Resources.AppResources.Culture = Core.Helpers.Settings.CultureInfo;
            InitializeComponent();
            LoadProfile();
            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem { Id = MenuItemType.Home, Title = zenvevan.Resources.AppResources.homeTitle, Icon = ApiConstants.IconHome },
                new HomeMenuItem { Id = MenuItemType.Profile, Title = zenvevan.Resources.AppResources.profileTitle, Icon = ApiConstants.IconProfileMenu },
                new HomeMenuItem { Id = MenuItemType.NotificationInbox, Title = zenvevan.Resources.AppResources.notificationsTitle, Icon = ApiConstants.IconNotification },
             };
            ListViewMenu.ItemsSource = menuItems;

            // The first entry is selected before the handler is attached, so opening the menu
            // highlights Home without navigating.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                if (e.SelectedItem == null || RootPage == null)
                    return;
                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };
        }

        public void NavitageTo(MenuItemType menuItemType)
        {
            // Single throws if no entry has this id, so only the three ids in the list can be
            // passed.
            ListViewMenu.SelectedItem = menuItems.Single(x => x.Id == menuItemType);
        }

        public void LoadProfile()
        {
            ProfileModel = new ProfileViewModel();
            ProfileModel.Username = Core.Helpers.Settings.UserName;
            ProfileModel.RoleId = Core.Helpers.Settings.RoleId;
            ProfileModel.PicUrl = Core.Helpers.Settings.ProfileImage;
            ProfileModel.RefreshProperties();
            // The binding context is set after every profile value is filled in.
            BindingContext = ProfileModel;
        }

        async void OnLoggedOut(object sender, EventArgs args)
        {
            var request = new SecurityServices();
            var success = await request.LogoutAsync();
            // On a failed logout nothing changes and the user stays on this page.
            if (success)
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
