/*
 * Builds the app's master-detail shell, with a MenuPage in the master pane and a content page
 * wrapped in a NavigationPage in the detail pane. The constructor picks the first detail page from
 * its optional action argument and caches it in MenuPages under its menu id. NavigateFromMenu then
 * creates at most one NavigationPage per menu id and reuses it afterwards, so each section keeps
 * its own navigation stack. Detail is swapped and the master pane closed only when the chosen page
 * differs from the one already shown.
 */
using zenvevan.Models;
using zenvevan.Views.Notifications;
using zenvevan.Views.Plans;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Maps a menu id (a MenuItemType value cast to int) to its wrapper page; entries are only
        /// ever added, so every page created here lives as long as this MainPage.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        /// <summary>
        /// Any non-blank action, such as "open", starts on the notification inbox; null, an empty
        /// string or whitespace starts on the home page. Beyond that blank check, the action text
        /// is not read.
        /// </summary>
        public MainPage(string action = null)
        {
            InitializeComponent();

            // SplitOnPortrait keeps the master and detail panes side by side in portrait
            // orientation where the platform supports a split view.
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            MenuPage menuPage = new MenuPage()
            {
                Title = zenvevan.Resources.AppResources.homeTitle,
                IconImageSource = "menu.png"
            };

            Master = menuPage;

            if (!string.IsNullOrWhiteSpace(action))
            {
                // Activator.CreateInstance builds the page through its parameterless constructor,
                // and the as cast hands it to NavigationPage as a Page.
                Detail =
                    new NavigationPage(Activator.CreateInstance(typeof(NotificationInboxPage)) as Page)
                    {
                        BackgroundColor = Color.FromHex("CDD3DB"),
                        BarBackgroundColor = Color.FromHex("FFDB00"),
                        BarTextColor = Color.FromHex("15375E"),
                    };

                // The bar colors are also written through the bindable properties on Detail, with
                // the same values as the initializer above.
                Detail.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("FFDB00"));
                Detail.SetValue(NavigationPage.BarTextColorProperty, Color.FromHex("15375E"));

                // The inbox is cached before menuPage.NavigateTo runs, so a later NavigateFromMenu
                // call for this id finds it already present and, since it is already Detail,
                // leaves it as is.
                MenuPages.Add((int)MenuItemType.NotificationInbox, (NavigationPage)Detail);
                menuPage.NavigateTo(MenuItemType.NotificationInbox);
            }
            else
            {
                Detail =
                    new NavigationPage(Activator.CreateInstance(typeof(HomePage)) as Page)
                    {
                        BackgroundColor = Color.FromHex("CDD3DB"),
                        BarBackgroundColor = Color.FromHex("FFDB00"),
                        BarTextColor = Color.FromHex("15375E"),
                    };

                Detail.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("FFDB00"));
                Detail.SetValue(NavigationPage.BarTextColorProperty, Color.FromHex("15375E"));

                // Caching the start page under Home means choosing Home from the menu reuses this
                // instance instead of building a second HomePage.
                MenuPages.Add((int)MenuItemType.Home, (NavigationPage)Detail);
            }
        }

        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    // Every case wraps a new page with the same three colors that the constructor
                    // uses, so each section looks alike.
                    case (int)MenuItemType.Home:
                        MenuPages.Add(id, new NavigationPage(new HomePage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                    case (int)MenuItemType.Profile:
                        MenuPages.Add(id, new NavigationPage(new ProfilePage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                    case (int)MenuItemType.Plans:
                        MenuPages.Add(id, new NavigationPage(new PlansPage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                    case (int)MenuItemType.CancelledPlans:
                        MenuPages.Add(id, new NavigationPage(new CancelledPlanPage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                    case (int)MenuItemType.CompletedPlans:
                        MenuPages.Add(id, new NavigationPage(new CompletedPlanPage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                    case (int)MenuItemType.Notification:
                        MenuPages.Add(id, new NavigationPage(new NotificationPage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                    case (int)MenuItemType.NotificationInbox:
                        MenuPages.Add(id, new NavigationPage(new NotificationInboxPage())
                        {
                            BackgroundColor = Color.FromHex("CDD3DB"),
                            BarBackgroundColor = Color.FromHex("FFDB00"),
                            BarTextColor = Color.FromHex("15375E"),
                        });
                        break;
                }
            }

            // An id that matches no case above adds nothing, so this indexer throws
            // KeyNotFoundException.
            var newPage = MenuPages[id];

            // Choosing the section already on screen changes neither Detail nor IsPresented, so
            // the master pane stays open.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // Only on Android, the master pane is closed 100 ms after the detail swap; other
                // platforms close it at once.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                IsPresented = false;
            }
        }
    }
}
