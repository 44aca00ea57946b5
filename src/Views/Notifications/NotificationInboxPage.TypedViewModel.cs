/*
 * Adds to the notification inbox page a property that exposes its base page's view model as a
 * NotificationHistoryViewModel.
 */
using zenvevan.Helpers;
using zenvevan.ViewModels;
using zenvevan.Views.Notifications;
using zenvevan.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Views.Base;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationInboxPage : BaseContentPage
    {
        /// <summary>
        /// The as cast yields null, not an exception, when viewModel is null or another type.
        /// </summary>
        public NotificationHistoryViewModel VM => this.viewModel as NotificationHistoryViewModel;
    }
}
