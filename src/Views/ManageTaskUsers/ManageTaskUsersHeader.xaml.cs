/*
 * Code-behind for a Grid-based header whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageTaskUsersHeader : Grid
    {
        public ManageTaskUsersHeader()
        {
            // Builds the XAML-declared children; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
