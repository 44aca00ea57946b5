/*
 * Shows a list of assigned users by binding a supplied list to ListMultiSelect and clearing any
 * row selection as soon as it is made.
 */
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersAssignedViewPage : ContentPage
    {
        public UsersAssignedViewPage()
        {
            InitializeComponent();
        }
        public UsersAssignedViewPage(List<UserAssignedBaseViewModel> users)
        {
            InitializeComponent();

            // Only this constructor fills the list; the parameterless one leaves it without items.
            ListMultiSelect.ItemsSource = users;

        }

        private void ListMultiSelect_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps tapped rows from staying highlighted.
            ListMultiSelect.SelectedItem = null;
        }
    }
}
