/*
 * Gives the partial page class a parameterless constructor that builds the page's XAML-declared
 * layout.
 */
using zenvevan.Core.Helpers;
using zenvevan.Core.Services;
using zenvevan.ViewModels;
using zenvevan.Views.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.UserProfile
{
    public partial class UserHistoryTaskPage 
    {

        public UserHistoryTaskPage()
        {
            // Must run before any code uses the page's named XAML elements.
            InitializeComponent();
        }
    }
}
