/*
 * A popup page whose layout comes from its XAML, compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpMapPage : PopupPage
    {
        public PopUpMapPage()
        {
            // Builds the XAML-defined content; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
