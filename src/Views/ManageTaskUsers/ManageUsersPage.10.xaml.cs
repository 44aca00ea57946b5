using zenvevan.ViewModels.ManageTaskUsers;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageUsersPage : BaseContentPage
    {
    }
}
