/*
 * Builds a master-detail shell with a menu page as master and a navigation page as detail. It
 * caches one navigation page per menu item id, so returning to an item reuses its existing
 * navigation stack. The constructor picks the starting detail: the notification inbox when any
 * non-blank action is passed, otherwise the home page, and stores it in the cache.
 * NavigateFromMenu creates an item's page on first use, swaps it into Detail and closes the menu.
 * On iOS the home item is rebuilt on every visit and bypasses the cache.
 */
using zenvevan.Models;
using zenvevan.Views.Notifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Resources;

namespace zenvevan.Views.UserProfile
{
    [DesignTimeVisible(false)]
    public partial class UserMainPage : MasterDetailPage
    {
        /// <summary>
        /// Keyed by the int value of MenuItemType; entries are created on first use and kept for
        /// the life of this page.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();
        public UserMainPage(string action = null)
        {
            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            var menuPage = new UserMenuPage();
            menuPage.Title = AppResources.homeTitle;
            menuPage.IconImageSource = "menu.png";
            Master = menuPage;

            // The action's content is never inspected, so any non-whitespace value, such as "x",
            // opens the inbox.
            if (!string.IsNullOrWhiteSpace(action))
            {
                Detail = new NavigationPage(new NotificationInboxPage())
                {
                    BackgroundColor = Color.FromHex("CDD3DB"),
                    BarBackgroundColor = Color.FromHex("FFDB00"),
                    BarTextColor = Color.FromHex("15375E")
                };
                (Detail as NavigationPage).SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("FFDB00"));
                (Detail as NavigationPage).SetValue(NavigationPage.BarTextColorProperty, Color.FromHex("15375E"));
                // Seeding the cache with the current detail means a later NavigateFromMenu for
                // this id finds Detail already equal to the cached page and leaves it in place.
                MenuPages.Add((int)MenuItemType.NotificationInbox, (NavigationPage)Detail);
                menuPage.NavitageTo(MenuItemType.NotificationInbox);
            }
            else
            {
                Detail = new NavigationPage(new UserHomePage())
                {
                    BackgroundColor = Color.FromHex("CDD3DB"),
                    BarBackgroundColor = Color.FromHex("FFDB00"),
                    BarTextColor = Color.FromHex("15375E")
                };
                (Detail as NavigationPage).SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("FFDB00"));
                (Detail as NavigationPage).SetValue(NavigationPage.BarTextColorProperty, Color.FromHex("15375E"));
                MenuPages.Add((int)MenuItemType.Home, (NavigationPage)Detail);
            }
        }

        public async Task NavigateFromMenu(int id)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, Home always gets a fresh UserHomePage and the cached entry is left
                // untouched; the return skips the cache lookup below.
                if (id == (int)MenuItemType.Home)
                {
                    Detail = new NavigationPage(new UserHomePage())
                    {
                        BackgroundColor = Color.FromHex("CDD3DB"),
                        BarBackgroundColor = Color.FromHex("FFDB00"),
                        BarTextColor = Color.FromHex("15375E")
                    };
                    (Detail as NavigationPage).SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("FFDB00"));
                    (Detail as NavigationPage).SetValue(NavigationPage.BarTextColorProperty, Color.FromHex("15375E"));
                    IsPresented = false;
                    return;
                }
            }
            // Only Home, Profile and NotificationInbox have cases, so any other id leaves the
            // dictionary unchanged and the indexer below throws KeyNotFoundException.
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                case (int)MenuItemType.Home:
                    // Pages created here set bar colors only through the initializer, without the
                    // extra SetValue calls the constructor makes.
                    MenuPages.Add(id, new NavigationPage(new UserHomePage())
                    {
                        BackgroundColor = Color.FromHex("CDD3DB"),
                        BarBackgroundColor = Color.FromHex("FFDB00"),
                        BarTextColor = Color.FromHex("15375E")
                    });
                    break;

                case (int)MenuItemType.Profile:
                    MenuPages.Add(id, new NavigationPage(new ProfilePage())
                    {
                        BackgroundColor = Color.FromHex("CDD3DB"),
                        BarBackgroundColor = Color.FromHex("FFDB00"),
                        BarTextColor = Color.FromHex("15375E")
                    });
                    break;

                case (int)MenuItemType.NotificationInbox:
                    MenuPages.Add(id, new NavigationPage(new NotificationInboxPage())
                    {
                        BackgroundColor = Color.FromHex("CDD3DB"),
                        BarBackgroundColor = Color.FromHex("FFDB00"),
                        BarTextColor = Color.FromHex("15375E")
                    });
                    break;


                }
            }

            var newPage = MenuPages[id];

            // Choosing the item that is already shown does nothing, and the menu stays as it was.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // On Android the detail swap gets 100 ms before the master menu is hidden.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }
    }
}
