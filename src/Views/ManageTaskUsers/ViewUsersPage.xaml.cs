/*
 * Displays a task name above a list of the users passed in, and clears each row selection as soon
 * as it happens.
 */
using Plugin.Settings;
using zenvevan.Views.ManageTaskUsers;
using zenvevan.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewUsersPage : ContentPage
    {
        public ViewUsersPage(List<UserAssignedBaseViewModel> users, string taskName)
        {
            InitializeComponent();

            lblTaskName.Text = taskName;
            // A plain List does not raise collection-change events, so later changes to the
            // caller's list will not refresh the view.
            ListMultiSelect.ItemsSource = users;
        }

        /// <summary>
        /// Setting SelectedItem to null fires this handler again with no item, which just clears it
        /// again, so no row stays highlighted.
        /// </summary>
        private void ListMultiSelect_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
