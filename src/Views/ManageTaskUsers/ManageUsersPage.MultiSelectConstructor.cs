/*
 * Constructs the page, whose XAML layout is compiled at build time because of the XamlCompilation
 * attribute.
 */
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using zenvevan.Views.Base;
using zenvevan.Services;
using Plugin.Settings;
using Xamarin.Forms.Xaml;

using zenvevan.Services.Renderers;
using zenvevan.ViewModels.ManageTaskUsers;
using zenvevan.Core.Helpers;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageUsersPage : BaseContentPage
    {

        public ManageUsersPage()
        {
            // Must run before any named XAML element is used, because this call creates those
            // elements.
            InitializeComponent();
        }
    }
}
