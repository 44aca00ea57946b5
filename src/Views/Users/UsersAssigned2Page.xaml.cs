/*
 * Shows a multi-select list of users and sends the ids of the selected ones to a task service,
 * which assigns them to either a task or a planned task. The constructor stores the task id and
 * kind and wraps the given users in a view model that the list binds to. AddUsers picks the
 * service call from IsPlannedTask, then opens a success popup or an error popup. Closing the
 * success popup leaves the page, and closing the error popup clears the shared error state in
 * Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersAssigned2Page : ContentPage
    {
        private UsersAssignedViewModel usersUnAssignedViewModels;

        private int _IdPlannedTask { get; set; }

        private int IdPlannedTask
        {
            get => _IdPlannedTask;
            // Raises the change notification only when the value actually differs.
            set { if (_IdPlannedTask == value) return; _IdPlannedTask = value; OnPropertyChanged(nameof(IdPlannedTask)); }
        }

        private bool _IsPlannedTask { get; set; }

        private bool IsPlannedTask
        {
            get => _IsPlannedTask;
            set { if (_IsPlannedTask == value) return; _IsPlannedTask = value; OnPropertyChanged(nameof(IsPlannedTask)); }
        }

        List<UserAssignedBaseViewModel> Users = new List<UserAssignedBaseViewModel>();

        public UsersAssigned2Page()
        {
            InitializeComponent();
        }

        public UsersAssigned2Page(List<UserAssignedBaseViewModel> users, int idPlannedTask, bool canEditUsers, bool isPlannedTask)
        {
            IsPlannedTask = isPlannedTask;
            IdPlannedTask = idPlannedTask;

            Users = new List<UserAssignedBaseViewModel>();
            Users = users;

            InitializeComponent();

            usersUnAssignedViewModels = new UsersAssignedViewModel(Users);

            // The list binds to the view model's UserAssigned collection, so AddUsers reads the
            // selection from these same items.
            ListMultiSelect.ItemsSource = usersUnAssignedViewModels.UserAssigned;

            bntAddUser.IsVisible = canEditUsers;
        }

        private async void AddUsers(object sender, EventArgs args)
        {
            TaskServices taskServices = new TaskServices();

            List<int> _usersIds = new List<int>();

            // Keeps only checked items; for example, five users with two checked yield two ids.
            _usersIds = usersUnAssignedViewModels.UserAssigned.Where(x => x.IsSelected).Select(u => u.Data.Id).ToList();

            // With nothing selected, no service call is made.
            if (_usersIds.Count > 0)
            {
                bool result = false;

                // The same id is sent either way; only the flag decides which endpoint receives
                // it.
                if (IsPlannedTask)
                {
                    result = await taskServices.AddUsersPlannedTaskAsync(IdPlannedTask, _usersIds);
                }
                else
                {
                    result = await taskServices.AddUsersTaskAsync(IdPlannedTask, _usersIds);
                }

                if (result)
                {
                    popupAssignedUser.IsVisible = true;
                }
                else
                {
                    // Without a flagged service error, the label keeps whatever text it already
                    // holds.
                    if (Settings.HasErrorService)
                        lblErrorMessage.Text = Settings.MessageErrorservice;

                    popupAssignedUserError.IsVisible = true;
                }
            }
            else
            {
                lblErrorMessage.Text = zenvevan.Resources.AppResources.userAddNone;
                popupAssignedUserError.IsVisible = true;
            }
        }

        async void btnCloseModal_Clicked(object sender, EventArgs e)
        {
            popupAssignedUser.IsVisible = false;
            await Navigation.PopAsync();

        }
        void btnCloseModalError_Clicked(object sender, EventArgs e)
        {
            // Clears the error state so a later failure cannot show this stale message.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
            popupAssignedUserError.IsVisible = false;

        }
    }
}
