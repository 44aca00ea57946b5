/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        public ChangePasswordPage()
        {
            // Creates the controls declared in XAML, so it must run first.
            InitializeComponent();
        }
    }
}
