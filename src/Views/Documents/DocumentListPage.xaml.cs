/*
 * Code-behind for a XAML-compiled tabbed page whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentListPage : Xamarin.Forms.TabbedPage
    {
        public DocumentListPage()
        {
            // Builds the children declared in the XAML; without this call the page would show no
            // tabs.
            InitializeComponent();
        }
    }
}
