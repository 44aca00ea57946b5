/*
 * Builds the side menu. It binds a profile model filled from stored settings, lists seven
 * localized entries and passes the chosen entry's numeric id to the main page's navigation.
 * NavigateTo navigates by changing the selection, which runs the same selection handler. Logging
 * out swaps the app's root page for a login page only when the logout call returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;

namespace zenvevan.Views
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        public ProfileViewModel ProfileModel;
        List<HomeMenuItem> menuItems;
        /// <summary>
        /// Read anew on each access; it is null whenever the app's main page is not a MainPage.
        /// </summary>
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        public MenuPage()
        {
            // The culture is set before the header and menu titles are read, so they come out in
            // the user's language.
            zenvevan.Resources.AppResources.Culture = Settings.CultureInfo;
            InitializeComponent();
            LoadProfile();
            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem { Id = MenuItemType.Home, Title = zenvevan.Resources.AppResources.homeTitle, Icon = Models.Constants.ApiConstants.IconHome}, 
                new HomeMenuItem { Id = MenuItemType.Profile, Title = zenvevan.Resources.AppResources.profileTitle, Icon = Models.Constants.ApiConstants.IconProfileMenu}, 
                new HomeMenuItem { Id = MenuItemType.Plans, Title = zenvevan.Resources.AppResources.plansTitle, Icon = Models.Constants.ApiConstants.IconPlan}, 
                new HomeMenuItem { Id = MenuItemType.CompletedPlans, Title = zenvevan.Resources.AppResources.CompletedPlansTitle, Icon = Models.Constants.ApiConstants.IconPlan}, 
                new HomeMenuItem { Id = MenuItemType.CancelledPlans, Title = zenvevan.Resources.AppResources.cancelledPlansTitle, Icon = Models.Constants.ApiConstants.IconPlan}, 
                new HomeMenuItem { Id = MenuItemType.Notification, Title = zenvevan.Resources.AppResources.notificationsManageTitle, Icon = Models.Constants.ApiConstants.IconNotification}, 
                new HomeMenuItem { Id = MenuItemType.NotificationInbox, Title = zenvevan.Resources.AppResources.notificationsTitle, Icon = Models.Constants.ApiConstants.IconNotification}
            };
            ListViewMenu.ItemsSource = menuItems;
            // The first entry is selected before the handler is attached, so building the page
            // does not trigger navigation.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // A cleared selection or a different root page ends the handler without
                // navigating.
                if (e.SelectedItem == null || RootPage == null)
                    return;

                // The enum value is passed as its int.
                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };
        }
        public void NavigateTo(MenuItemType menuItemType)
        {
            // Single throws if the type has no entry in the list. Selecting an entry other than
            // the current one raises ItemSelected, which does the navigation.
            ListViewMenu.SelectedItem = menuItems.Single(x => x.Id == menuItemType);
        }
        public void LoadProfile()
        {
            ProfileModel = new ProfileViewModel();
            ProfileModel.Username = Settings.UserName;
            ProfileModel.PicUrl = Settings.ProfileImage;
            ProfileModel.RoleId = Settings.RoleId;
            ProfileModel.RefreshProperties();
            // Each call replaces the binding context with a fresh model, so the header shows the
            // current stored settings.
            BindingContext = ProfileModel;
        }
        async void OnLoggedOut(object sender, EventArgs args)
        {
            
            SecurityServices securityService = new SecurityServices();
            var response = await securityService.LogoutAsync();
            // On a false result the menu stays as it is and no message is shown.
            if (response)
            {
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
        }
    }
}
