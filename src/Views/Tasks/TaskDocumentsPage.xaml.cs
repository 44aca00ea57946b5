/*
 * Tabbed page whose tabs come entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zenvevan.Models;

namespace zenvevan.Views.Tasks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDocumentsPage : TabbedPage
    {
        public TaskDocumentsPage()
        {
            // Builds the XAML-declared tabs; without this call the page shows none.
            InitializeComponent();
        }
    }
}
