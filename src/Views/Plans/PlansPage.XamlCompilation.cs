using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.ViewModels;
using Xamarin.Essentials;
using zenvevan.Core.Models;
using zenvevan.Core.BusinessServices;
using zenvevan.WholeAppServices;
using zenvevan.Views.Base;

namespace zenvevan.Views.Plans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlansPage : BaseContentPage
    {

    }
}
