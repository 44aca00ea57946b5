using zenvevan.Core.Constants;
using zenvevan.Models;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : BaseContentPage
    {
    }
}
