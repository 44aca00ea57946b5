using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using zenvevan.Core.Interfaces;

namespace zenvevan.Core.Services
{
    /// <summary>
    /// Hands the app's start, sleep and resume to the page the user sees, when that page wants
    /// them (IAppStateAware).
    /// </summary>
    public static class AppStateAwareService
    {
        public static Task AwareOnStartAsync(Page page)
        {
            return GetShownPage(page) is IAppStateAware aware ? aware.OnStartApplicationAsync() : Task.CompletedTask;
        }

        public static Task AwareOnSleepAsync(Page page)
        {
            return GetShownPage(page) is IAppStateAware aware ? aware.OnSleepApplicationAsync() : Task.CompletedTask;
        }

        public static Task AwareOnResumeAsync(Page page)
        {
            return GetShownPage(page) is IAppStateAware aware ? aware.OnResumeApplicationAsync() : Task.CompletedTask;
        }

        /// <summary>
        /// The top modal page if there is one, otherwise the main page, followed down through
        /// flyout details, navigation stacks and tabs to the page on screen.
        /// </summary>
        private static Page GetShownPage(Page page)
        {
            var shown = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            while (true)
            {
                switch (shown)
                {
                    case FlyoutPage flyout:
                        shown = flyout.Detail;
                        break;
                    case NavigationPage navigation:
                        shown = navigation.CurrentPage;
                        break;
                    case TabbedPage tabbed:
                        shown = tabbed.CurrentPage;
                        break;
                    default:
                        return shown;
                }
            }
        }
    }
}
