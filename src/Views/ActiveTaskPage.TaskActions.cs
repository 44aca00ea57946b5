/*
 * Handles the user actions on the active task page: sending a chat response, editing the
 * description, toggling the need-assistance flag, starting or stopping repetition, showing an
 * alert and opening a map. Most handlers follow the same pattern: disable the control or show the
 * activity indicator, call a service, then update the view model on success. Chat messages are
 * also broadcast over SignalR to the group built from IdPlan and IdTask. On failure, PopupError
 * shows the stored service error message when Settings.HasErrorService is set, and a generic
 * message otherwise. The handlers share the page's IdTask, IdPlan, activeTaskViewModel,
 * taskService field and popup controls.
 */
using System;
using zenvevan.Controls;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using zenvevan.Views.Base;
using zenvevan.ViewModels;
using zenvevan.Core.ApiServices;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Resources;
using zenvevan.Core.Helpers;
using zenvevan.Core.Extensions;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using zenvevan.Views.CustomControls;
using MvvmHelpers;

namespace zenvevan.Views
{
    public partial class ActiveTaskPage : BaseContentPage
	{	
        /// <summary>
        /// Only non-blank input is sent, prefixed with chatTaskResponse; for example, "done"
        /// becomes "{chatTaskResponse} done". On success the message is broadcast and the user is
        /// taken to the task's ChatPage.
        /// </summary>
        private async void Response_Clicked(object sender, System.EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(txtResponse.Text))
            {
                try
                {
                    // Disabling the button while the send is awaited stops repeated taps from
                    // sending the message twice.
                    btnResponse.IsEnabled = false;
                    var response = txtResponse.Text;
                    // The input is cleared before the await, so it stays empty even if sending
                    // fails.
                    txtResponse.Text = string.Empty;
                    var serviceChat = new ChatServices();
                    var message = $"{AppResources.chatTaskResponse} {response}";
                    var result = await serviceChat.SendMessage(
                        message,
                        IdTask);
                    btnResponse.IsEnabled = true;
                    // A false result means the service reported a failure without throwing.
                    if (result)
                    {
                        // The broadcast happens only after the message has been stored, so group
                        // members never receive a message the server rejected.
                        var signalR = new SignalRService();
                        var groupChatName = SignalRService.GetGroupChatName(IdPlan, IdTask);
                        await signalR.SendMessageGroupAsync(
                            groupChatName,
                            Settings.UserName,
                            message,
                            DateTime.Now);
                        // The menu is closed before ChatPage is pushed onto the Detail navigation
                        // stack.
                        RootPage.IsPresented = false;
                        await RootPage.Detail.Navigation.PushAsync(new ChatPage(IdTask, IdPlan, TaskName));
                    }
                    else
                    {
                        if (Settings.HasErrorService)
                            PopupError.Text = Settings.MessageErrorservice.TrimStart('"').TrimEnd('"');
                        else
                            PopupError.Text = AppResources.MessageGenericError;

                        btnResponse.IsEnabled = true;
                        PopupError.IsVisible = true;
                    }
                }
                catch (BaseServicesException)
                {
                    // PopupError keeps whatever text it already holds here.
                    btnResponse.IsEnabled = true;
                    PopupError.IsVisible = true;
                }
                catch
                {
                    // Other exceptions show the service message without trimming the quotes.
                    PopupError.Text = Settings.MessageErrorservice;
                    btnResponse.IsEnabled = true;
                    PopupError.IsVisible = true;
                }
            }
        }

        private void EditDescription_Tapped(object sender, System.EventArgs e)
        {
            // Prefilling the editor with the current description lets the user edit it instead of
            // retyping it.
            entDescription.Text = activeTaskViewModel.Description;
            PopupEditDescription.IsVisible = true;
        }

        /// <summary>
        /// The text is normalised with StringToEmptyNonWhiteSpaceOrDefault. The update runs only
        /// while the shared static flag StringExtensions.IsEmptyOrDefault reads true, and a
        /// successful update resets that flag to false. Null text skips the update and shows
        /// lblNotificationError instead.
        /// </summary>
        private async void UpdateDescription_Clicked(object sender, System.EventArgs e)
        {
            if (entDescription.Text != null)
            {
                entDescription.Text = entDescription.Text.StringToEmptyNonWhiteSpaceOrDefault();
                if (StringExtensions.IsEmptyOrDefault)
                {
                    PopupEditDescription.IsVisible = false;
                    activityIndicator.IsRunning = true;
                    taskService = new TaskServices();
                    var result = await taskService.UpdateActiveTaskDescriptionAsync(IdTask, entDescription.Text);
                    activityIndicator.IsRunning = false;
                    if (result)
                    {
                        // The view model is updated only after the server confirms, so a failed
                        // call leaves the displayed description unchanged.
                        activeTaskViewModel.Description = entDescription.Text;
                        entDescription.Text = string.Empty;
                        PopupError.Text = AppResources.MessageUpdateDescriptionOk;
                        StringExtensions.IsEmptyOrDefault = false;
                    }
                    else
                    {
                        if (Settings.HasErrorService)
                            PopupError.Text = Settings.MessageErrorservice;
                        else
                            PopupError.Text = AppResources.MessageGenericError;
                    }

                    // PopupError is used for both the success message and the error message.
                    PopupError.IsVisible = true;
                }
            }
            else
            {
                lblError.Text = AppResources.lblNotificationError;
            }
        }
        private void CancelUpdateDescription_Clicked(object sender, System.EventArgs e)
        {
            // Clearing the editor discards the unsaved edit.
            entDescription.Text = string.Empty;
            PopupEditDescription.IsVisible = false;
        }

        /// <summary>
        /// Toggles the task's need-assistance state on the server. On success it updates the label,
        /// posts the matching chat message and broadcasts it. The frame is disabled for the
        /// duration so the toggle cannot run twice at once.
        /// </summary>
        private async void Need_Assistance_Tapped(object sender, System.EventArgs e)
        {
            frmNeedAssistance.IsEnabled = false;
            activityIndicator.IsRunning = true;
            taskService = new TaskServices();
            var serviceChat = new ChatServices();
            var dateNow = DateTime.Now;
            var signalR = new SignalRService();
            var groupChatName = SignalRService.GetGroupChatName(IdPlan, IdTask);
            // result reflects only the toggle request, not the chat or SignalR steps.
            bool result = false;

            try
            {
                // The current view model state decides which request is sent, so each tap flips
                // the state.
                if (activeTaskViewModel.NeedAssistance)
                {
                    // NeedAssistance is changed only after the request succeeds.
                    result = await taskService.NotNeedAssitenceTaskAsync(IdTask);

                    if (result)
                    {
                        activeTaskViewModel.NeedAssistance = false;
                        lblNeedAssitence.Text = AppResources.chatTaskNoRequireAsistence;

                        var responseChat = await serviceChat.SendMessage(
                            AppResources.chatTaskNoRequireAsistence ?? string.Empty,
                            IdTask);

                        // A failed chat send skips the broadcast but leaves result true, so the
                        // success popup still appears.
                        if (responseChat)
                        {
                            await signalR.SendMessageGroupAsync(
                                groupChatName,
                                Settings.UserName,
                                AppResources.chatTaskNoRequireAsistence ?? string.Empty,
                                dateNow);
                        }
                    }
                }
                else
                {
                    result = await taskService.NeedAssitenceTaskAsync(IdTask);

                    if (result)
                    {
                        activeTaskViewModel.NeedAssistance = true;
                        lblNeedAssitence.Text = AppResources.chatTaskRequireAssistence;

                        // The same dateNow is given to the stored message and the broadcast, so
                        // both carry one timestamp.
                        var responseChat = await serviceChat.SendMessage(
                            AppResources.chatTaskRequireAssistence ?? string.Empty,
                            IdTask,
                            dateNow);

                        if (responseChat)
                        {
                            await signalR.SendMessageGroupAsync(
                                groupChatName,
                                Settings.UserName,
                                AppResources.chatTaskRequireAssistence ?? string.Empty,
                                dateNow);
                        }
                    }
                }
            }
            catch (BaseServicesException)
            {
            }
            // These run after the try on every path, so the indicator stops and the frame becomes
            // usable again.
            activityIndicator.IsRunning = false;
            frmNeedAssistance.IsEnabled = true;

            if (result)
            {
                // Closing this popup through OnClose_Clicked opens the chat.
                popupNeedAssistence.IsVisible = true;
            }
            else
            {
                if (Settings.HasErrorService)
                    PopupError.Text = Settings.MessageErrorservice.TrimStart('"').TrimEnd('"');
                else
                    PopupError.Text = AppResources.MessageGenericError;

                PopupError.IsVisible = true;
            }
        }

        private void Set_Repetitive_Task_Tapped(object sender, System.EventArgs e)
        {
            // This only asks for confirmation; the service call happens in
            // OnOkActivatedRepetition_Clicked.
            popupActivateRepetition.IsVisible = true;
        }
        private void Stop_Repetitive_Task_Tapped(object sender, System.EventArgs e)
        {
            // This only asks for confirmation; the service call happens in
            // OnOkDeactivatedRepetition_Clicked.
            popupDeactivateRepetition.IsVisible = true;
        }
        private async void OnClose_Clicked(object sender, System.EventArgs e)
        {
            popupNeedAssistence.IsVisible = false;
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new ChatPage(IdTask, IdPlan, TaskName));
        }

        private void OnOkActivatedRepetition_Clicked(object sender, System.EventArgs e)
        {
            // The work is queued on the UI thread, and the handler returns without waiting for it.
            MainThread.BeginInvokeOnMainThread(async () => await ActivateRepetition());
        }

        private async Task ActivateRepetition()
        {
            popupActivateRepetition.IsVisible = false;
            activityIndicator.IsRunning = true;
            if (await new TaskServices().StartRepetitiveTaskAsync(IdTask))
            {
                // Reloading the task lets the page show the new repetition state; the indicator
                // keeps running until the reload finishes.
                await LoadTaskAsync();
                activityIndicator.IsRunning = false;
            }
            else
            {
                activityIndicator.IsRunning = false;
                if (Settings.HasErrorService)
                    PopupError.Text = Settings.MessageErrorservice.TrimStart('"').TrimEnd('"');
                else
                    PopupError.Text = AppResources.MessageGenericError;

                PopupError.IsVisible = true;
            }
        }

        private void OnCancelActivateRepetition_Clicked(object sender, System.EventArgs e)
        {
            popupActivateRepetition.IsVisible = false;
        }

        private void OnOkDeactivatedRepetition_Clicked(object sender, System.EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(async () => await DeactivateRepetition());
        }

        private async Task DeactivateRepetition()
        {
            popupDeactivateRepetition.IsVisible = false;
            activityIndicator.IsRunning = true;
            if (await new TaskServices().StopRepetitiveTaskAsync(IdTask))
            {
                // The stop path mirrors ActivateRepetition: reload on success, error popup on
                // failure.
                await LoadTaskAsync();
                activityIndicator.IsRunning = false;
            }
            else
            {
                activityIndicator.IsRunning = false;
                if (Settings.HasErrorService)
                    PopupError.Text = Settings.MessageErrorservice.TrimStart('"').TrimEnd('"');
                else
                    PopupError.Text = AppResources.MessageGenericError;

                PopupError.IsVisible = true;
            }
        }

        private void OnCancelDectivateRepetition_Clicked(object sender, System.EventArgs e)
        {
            popupDeactivateRepetition.IsVisible = false;
        }

        /// <summary>
        /// The alert is awaited until it is dismissed, then the callback runs; a null callback is
        /// skipped.
        /// </summary>
        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }
        private void ViewMap_Tapped(object sender, System.EventArgs e)
        {
            // The map opens only while the page is not in editing mode, using the page's latitude
            // and longitude.
            if (!isEditing)
                MapsHelper.ExecuteMapApp(latitude, longitude);
        }
    }
}
