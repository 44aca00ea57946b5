/*
 * Shows a multi-select list of users assigned to a task and removes the selected ones through the
 * task service. The constructor wraps the passed users in a view model whose UserAssigned
 * collection feeds the list, and RemoveUsers reads IsSelected from that same collection.
 * IsPlannedTask picks which service call is made, and the result shows in one of two popups.
 * Closing the success popup leaves the page, while closing the error popup clears the shared error
 * settings and resets the message label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.MultiSelectListView;
using zenvevan.ViewModels;
using zenvevan.Core.ApiServices;
using Newtonsoft.Json;

namespace zenvevan.Views.Users
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersAssigned1Page : ContentPage
    {
        /// <summary>
        /// Only the four-argument constructor creates this, so RemoveUsers depends on the page
        /// being built that way.
        /// </summary>
        UsersAssignedViewModel usersAssignedViewModels;
        int idPlannedTask;
        bool isPlannedTask;

        /// <summary>
        /// The same id goes to both removal calls, planned or not; the setter raises a change only
        /// when the value differs.
        /// </summary>
        int IdPlannedTask
        {
            get { return idPlannedTask; }
            set
            {
                if (idPlannedTask == value)
                    return;
                idPlannedTask = value;
                OnPropertyChanged();
            }
        }
        bool IsPlannedTask
        {
            get { return isPlannedTask; }
            set
            {
                if (isPlannedTask == value)
                    return;
                isPlannedTask = value;
                OnPropertyChanged();
            }
        }
        List<UserAssignedBaseViewModel> Users;
        public UsersAssigned1Page()
        {
            
            InitializeComponent();
        }
        public UsersAssigned1Page(List<UserAssignedBaseViewModel> users, int idPlannedTask, bool canEditUsers, bool isPlannedTask)
        {
            IsPlannedTask = isPlannedTask;
            IdPlannedTask = idPlannedTask;
            Users = new List<UserAssignedBaseViewModel>();
            Users = users;
            InitializeComponent();
            usersAssignedViewModels = new UsersAssignedViewModel(Users);
            ListMultiSelect.ItemsSource = usersAssignedViewModels.UserAssigned;
            // The remove button is hidden when the caller does not allow editing users.
            btnRemoveUsers.IsVisible = canEditUsers;
        }

        async void RemoveUsers(object sender, EventArgs args)
        {
            TaskServices taskServices = new TaskServices();
            List<int> idsUserRemoved = new List<int>();

            // Takes the Data.Id of each checked row; if none are checked, the else branch shows
            // the userRemoveNone message instead of calling the service.
            idsUserRemoved = usersAssignedViewModels.UserAssigned.Where(u => u.IsSelected).Select(u => (u.Data.Id)).ToList();
            if(idsUserRemoved.Count > 0)
            {
                bool userRemoved = false; 
                if (IsPlannedTask)
                {
                    userRemoved = await taskServices.RemoveUsersPlannedTaskAsync(IdPlannedTask, idsUserRemoved);
                }
                else
                {
                    userRemoved = await taskServices.RemoveUsersTaskAsync(IdPlannedTask, idsUserRemoved);
                }

                if (userRemoved)
                {
                    popupRemovedUser.IsVisible = true;
                }
                else
                {
                    // When the service reports no message, the label keeps whatever text it
                    // already holds, usually the generic error set on close.
                    if (Core.Helpers.Settings.HasErrorService)
                    {
                        lblErrorMessage.Text = Core.Helpers.Settings.MessageErrorservice;
                    }
                    popupRemoveUserError.IsVisible = true;
                }
                
            }
            else
            {
                lblErrorMessage.Text = zenvevan.Resources.AppResources.userRemoveNone;
                popupRemoveUserError.IsVisible = true;
            }


        }
        /// <summary>
        /// Hides the success popup, then returns to the previous page.
        /// </summary>
        async void btnCloseModal_Clicked(object sender, EventArgs e)
        {
            popupRemovedUser.IsVisible = false;
            await Navigation.PopAsync();
        }

        void btnCloseModalError_Clicked(System.Object sender, System.EventArgs e)
        {
            Core.Helpers.Settings.HasErrorService = false;
            Core.Helpers.Settings.MessageErrorservice = string.Empty;
            // Applies the saved culture before reading the generic message so it comes in that
            // language.
            zenvevan.Resources.AppResources.Culture = Core.Helpers.Settings.CultureInfo;
            lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
            popupRemoveUserError.IsVisible = false;
        }
    }
}
