/*
 * Shows groups of users through a GroupsUsersViewModel, lets the user expand a group, and sends
 * all user ids of a tapped group to a task service. The second constructor fills the view model
 * and records the task id and whether it is planned, and AddGroup_Tapped chooses the service call
 * from that flag. Success shows a confirmation popup whose close button pops the page. Failure
 * shows an error popup filled from the shared Settings error state, which closing that popup
 * clears.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Plugin.Settings;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersGroups3Page : ContentPage
    {
        private bool _isPlannedTask;

        private int _idPlannedTask;

        private GroupsUsersViewModel groupsUsersViewModel;
        /// <summary>
        /// Raises a change notification only when the value differs; IdPlannedTask follows the same
        /// pattern.
        /// </summary>
        private bool IsPlannedTask
        {
            get => _isPlannedTask;
            set
            {
                if (_isPlannedTask == value) return;
                _isPlannedTask = value;
                OnPropertyChanged(nameof(IsPlannedTask));
            }
        }
        private int IdPlannedTask
        {
            get => _idPlannedTask;
            set
            {
                if (_idPlannedTask == value) return;
                _idPlannedTask = value;
                OnPropertyChanged(nameof(IdPlannedTask));
            }
        }
        public UsersGroups3Page()
        {
            InitializeComponent();

            groupsUsersViewModel = new GroupsUsersViewModel();
            BindingContext = groupsUsersViewModel;
        }

        public UsersGroups3Page(int idPlannedTask, List<GroupsUsers> groupsUsers, bool canEditUsers, bool isPlannedTask)
        {
            IsPlannedTask = isPlannedTask;
            IdPlannedTask = idPlannedTask;
            groupsUsersViewModel = new GroupsUsersViewModel
            {
                GroupUsers = groupsUsers,
                CanEdit = canEditUsers
            };
            InitializeComponent();

            BindingContext = groupsUsersViewModel;
        }

        private void See(object sender, System.EventArgs e)
        {
            // The button's binding context must be the group id boxed as an int, otherwise the
            // cast throws.
            var IdGroup = (int)((Button)sender).BindingContext;

            groupsUsersViewModel.Visible(IdGroup);
            BindingContext = groupsUsersViewModel;
        }

        private async void AddGroup_Tapped(object sender, EventArgs e)
        {
            // The label's binding context must be a GroupsUsers; every user in that group is sent,
            // duplicates included.
            var ids = ((GroupsUsers)((Label)sender).BindingContext).Users.Select(g => g.Id).ToList();

            Core.ApiServices.TaskServices _taskServicesService = new Core.ApiServices.TaskServices();
            bool request = false;
            if (IsPlannedTask)
            {
                request = await _taskServicesService.AddUsersPlannedTaskAsync(IdPlannedTask, ids);
            }
            else
            {
                // For a non-planned task the same stored id is passed as the plain task id.
                request = await _taskServicesService.AddUsersTaskAsync(IdPlannedTask, ids);
            }
            if (request)
            {
                popupAddGroup.IsVisible = true;
            }
            else
            {
                // With no service error flagged, the label keeps its current text, which the error
                // close handler resets to the generic message.
                if (Settings.HasErrorService)
                {
                    lblErrorMessage.Text = Settings.MessageErrorservice;
                }

                popupError.IsVisible = true;
            }
        }

        private async void btnCloseModal_Clicked(object sender, EventArgs e)
        {
            popupAddGroup.IsVisible = false;
            await Navigation.PopAsync();
        }

        private void btnCloseError_Clicked(object sender, EventArgs e)
        {
            // Clearing the shared error state keeps a stale message from appearing on a later
            // failure.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            lblErrorMessage.Text = AppResources.MessageGenericError;
            popupError.IsVisible = false;
        }
    }
}
