/*
 * Drives the task-user removal popup for this page and its back-button behaviour. The constructor
 * builds the view model as the binding context and subscribes to view-model messages. A remove
 * click seeds the popup with the selected list items and the task id. A non-null user sent back
 * hides the popup, prepares the removal and marks the delete popup closed. Back presses close an
 * open popup first and broadcast a user-changed message when the stored flag is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiDbLib.ModelDto.Users;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.ViewModels.ManageTaskUsers;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageUsersPage
    {
        private ManageUsersPageViewModel _viewModel;

        public ManageUsersPage()
        {
            InitializeComponent();
            _viewModel = new ManageUsersPageViewModel(this);
            BindingContext = _viewModel;

            // Runs for this key from any ManageUsersPageViewModel sender; the payload is the user
            // chosen for removal.
            MessagingCenter.Subscribe<ManageUsersPageViewModel, BaseUserDto>(this, GlobalAppStates.MessageManageTaskUserRemove, async (sender, arg) => { await OnPopupClosed(sender, arg); });
            MessagingCenter.Subscribe<ManageUsersPageViewModel>(this, GlobalAppStates.MessageEnableSwipeBack, (sender) => { EnableBackSwipe(); });
        }

        private async Task OnPopupClosed(ManageUsersPageViewModel send, BaseUserDto result)
        {
            // A null user means nothing was chosen, so the popup state is left untouched.
            if (result != null)
            {
                _viewModel.HidePopupCommand.Execute(null);
                MessagingCenter.Unsubscribe<ManageUsersPageViewModel, BaseUserDto>(this, UnitOfWork.MessagingMessenger.MessageRemoveAssignedUser);
                // Awaited so the delete popup is marked closed only after preparation finishes.
                await _viewModel.TaskUserRemove.PrepareRemoveAsync(result);
                _viewModel.TaskUserRemovePopup.IsUserDeletePopupOpen = false;
            }
        }

        private void OnRemoveClicked(object sender, EventArgs e)
        {
            // With no selection the click does nothing and no popup is seeded.
            if (lvUsers.SelectedItems.Count > 0)
            {
                _viewModel.TaskUserRemovePopup.Init(lvUsers.SelectedItems);
                _viewModel.TaskUserRemove.Init(_viewModel.TaskId);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (_viewModel.IsPopupOpened)
            {
                _viewModel.HidePopupCommand.Execute(null);
                // A fresh popup view model discards the previous selection.
                _viewModel.TaskUserRemovePopup = new ManageTaskUserRemovePopupViewModel();
                // Returning true consumes the back press, so the page stays open.
                return true;
            }
            if (_viewModel.UserInvitation.IsUserInvitationOpened)
            {
                _viewModel.HideInvitationPopupCommand.Execute(null);
                _viewModel.UserInvitation = new ManageTaskUserInvitationViewModel();
                return true;
            }

            // restore page states
            if (Settings.General.GetValueOrDefault<bool>(GlobalAppStates.FlagUserHasChanged))
                MessagingCenter.Send(this, GlobalAppStates.MessageUserHasChanged);


            return base.OnBackButtonPressed();
        }
    }
}
