/*
 * Forwards chat input to a SignalR group whose name is built once, in the constructor, from the
 * plan and task ids. Both commands run async void handlers that await the service. A failure
 * stores the exception message in ErrMessage and sets HasError rather than throwing to the caller.
 */
using System;
using System.Windows.Input;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models.Chat;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    /// <summary>
    /// Input bar of a task chat. The page posts each message; these commands pass it on to the
    /// other members of the chat's SignalR group.
    /// </summary>
    public class ChatPageViewModel : ViewModelBase
    {
        private readonly string groupChatName;
        /// <summary>
        /// Each instance of this view model creates its own SignalRService in the field
        /// initializer, before the constructor body runs.
        /// </summary>
        private readonly SignalRService signalRService = new SignalRService();
        private string textToSend;

        public ChatPageViewModel(int idTask, int idPlan)
        {
            // The group name stays fixed for the view model's life; the helper takes the plan id
            // first, the reverse of this constructor's parameter order.
            groupChatName = SignalRService.GetGroupChatName(idPlan, idTask);
            SendCommand = new Command<DateTime>(SendMessage);
            SendDocCommand = new Command<MessageDocModel>(SendDocument);
        }

        public string TextToSend
        {
            get => textToSend;
            set
            {
                if (string.Equals(textToSend, value, StringComparison.Ordinal))
                    return;
                textToSend = value;
                OnPropertyChanged(nameof(TextToSend));
            }
        }

        /// <summary>
        /// Sends TextToSend with the given time and empties it.
        /// </summary>
        public ICommand SendCommand { get; }

        public ICommand SendDocCommand { get; }

        private async void SendMessage(DateTime dateMessage)
        {
            // The text is copied before the box is emptied, so the send still carries what was
            // typed even though TextToSend is cleared before the await runs.
            var text = TextToSend;
            TextToSend = string.Empty;
            try
            {
                await signalRService.SendMessageGroupAsync(groupChatName, Settings.UserName, text, dateMessage);
            }
            catch (Exception ex)
            {
                ErrMessage = ex.Message;
                HasError = true;
            }
        }

        private async void SendDocument(MessageDocModel document)
        {
            try
            {
                await signalRService.SendDocumentGroupAsync(groupChatName, Settings.UserName, document.FileName, document.FileUrl, document.DateMessage, document.IsImage);
            }
            catch (Exception ex)
            {
                ErrMessage = ex.Message;
                HasError = true;
            }
        }
    }
}
