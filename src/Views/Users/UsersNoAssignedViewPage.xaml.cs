/*
 * Xamarin.Forms page that lists the given user view models and clears each row selection as soon
 * as it is made.
 */
using zenvevan.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersNoAssignedViewPage : ContentPage
    {
        public UsersNoAssignedViewPage()
        {
            InitializeComponent();
        }

        public UsersNoAssignedViewPage(List<UserAssignedBaseViewModel> users)
        {
            InitializeComponent();
            // The caller's list is bound directly; the parameterless constructor leaves the list
            // unbound.
            ListMultiSelect.ItemsSource = users;
        }

        private void ListMultiSelect_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops the tapped row staying highlighted.
            ListMultiSelect.SelectedItem = null;
        }
    }
}
