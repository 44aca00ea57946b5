using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Chat;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    /// <summary>
    /// The chat of one task. The input bar sends through this page, and the view model passes each
    /// message on to the task's SignalR group; while the page is shown it is in that group and
    /// adds what the other members send.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : BaseContentPage
    {
        private readonly int idTask;
        private readonly int idPlan;
        private readonly string groupChatName;
        private readonly ChatServices chatServices = new ChatServices();
        private readonly ChatPageViewModel viewModel;
        private ObservableCollection<Message> messages = new ObservableCollection<Message>();

        /// <summary>
        /// The entry shown while a file uploads, added by LoadFile and removed by LoadFileRemove.
        /// </summary>
        private Message uploadingMessage;

        private bool shown;

        /// <summary>
        /// The connection being opened or open for this showing of the page; null when there is
        /// none.
        /// </summary>
        private Task<SignalRService> connecting = Task.FromResult<SignalRService>(null);

        public ChatPage(int idTask, int idPlan, string taskName)
        {
            InitializeComponent();

            this.idTask = idTask;
            this.idPlan = idPlan;
            Title = taskName;
            groupChatName = SignalRService.GetGroupChatName(idPlan, idTask);
            // Every showing reloads the chat, since nothing arrives while the page is hidden.
            ForceRefreshOnAppearing = true;

            BindingContext = viewModel = new ChatPageViewModel(idTask, idPlan);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnAppearing()
        {
            shown = true;
            base.OnAppearing();
        }

        protected override async Task DoInitialize()
        {
            // The input bar and the attachment pages read the task from Settings.
            Settings.IdTaskForChat = idTask;

            activityIndicator.IsRunning = true;
            messages = await chatServices.GetMessagesByTask(idTask, idPlan);
            listMessages.ItemsSource = messages;
            activityIndicator.IsRunning = false;

            if (shown && chatServices.RequestCurrentNetworkState())
            {
                await chatServices.MarkAllChatsAsRead(idTask);
                connecting = ConnectAsync();
                await connecting;
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            shown = false;
            chatInput.UnFocusEntry();

            var leaving = connecting;
            connecting = Task.FromResult<SignalRService>(null);
            var signalRService = await leaving;
            if (signalRService == null)
            {
                return;
            }

            // What arrived while the page was shown has been seen.
            await chatServices.MarkAllChatsAsRead(idTask);

            signalRService.MessageGroupReceivedHandler -= OnMessageGroupReceived;
            try
            {
                await signalRService.RemoveToGroupAsync(Settings.IdUserChatTask, groupChatName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            await signalRService.DisconnectAsync();
        }

        /// <summary>
        /// Opens the hub connection under the user's chat id and joins the task's group. On failure
        /// the chat still works, without the other members' new messages.
        /// </summary>
        private async Task<SignalRService> ConnectAsync()
        {
            var signalRService = new SignalRService();
            signalRService.MessageGroupReceivedHandler += OnMessageGroupReceived;
            try
            {
                await signalRService.InitAsync(Settings.IdUserChatTask);
                await signalRService.AddToGroupAsync(Settings.IdUserChatTask, groupChatName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return signalRService;
        }

        private void OnMessageGroupReceived(object sender, MessageSignalR message)
        {
            // The user's own messages were added when they were sent.
            if (message.IdUser == Settings.IdUser)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() => AddMessage(new Message
            {
                User = message.Name,
                Text = message.Text,
                Image = string.IsNullOrEmpty(message.ProfileImage) ? ApiConstants.NoPic : message.ProfileImage,
                DateMessage = message.DateMessage,
                IsMine = false,
                HasImage = message.IsImage,
                HasDocument = message.HasDocument,
                FileName = message.FileName,
                UrlFile = message.FileUrl
            }));
        }

        /// <summary>
        /// Puts the message at the bottom of the chat, after a day header when it starts a new day.
        /// </summary>
        private void AddMessage(Message message)
        {
            if (!message.Date.Equals(Settings.DateChat))
            {
                var date = message.DateMessage.Date;
                messages.Insert(0, new Message
                {
                    User = message.User,
                    Image = ApiConstants.NoPic,
                    DateMessage = date,
                    Text = date.ToString("d MMMM yyyy", Settings.CultureInfo),
                    ViewDate = true,
                    IsMine = message.IsMine,
                    UrlFile = string.Empty
                });
                Settings.DateChat = message.Date;
            }

            messages.Insert(0, message);
        }

        public async Task SendMessage(DateTime dateMessage, string text)
        {
            if (await chatServices.SendMessage(text, idTask, dateMessage))
            {
                AddMessage(new Message
                {
                    User = Settings.UserName,
                    Text = text,
                    Image = Settings.ProfileImage,
                    DateMessage = dateMessage,
                    IsMine = true,
                    FileName = string.Empty,
                    UrlFile = string.Empty
                });
            }
            else
            {
                ShowError(Settings.HasErrorService ? Settings.MessageErrorservice : AppResources.MessageGenericError);
            }
        }

        public void LoadFile(DateTime dateMessage, string fileName)
        {
            uploadingMessage = new Message
            {
                User = Settings.UserName,
                Text = fileName,
                Image = Settings.ProfileImage,
                DateMessage = dateMessage,
                IsMine = true,
                UploadFile = true,
                FileName = fileName,
                UrlFile = string.Empty
            };
            AddMessage(uploadingMessage);
        }

        public void LoadFileRemove()
        {
            messages.Remove(uploadingMessage);
        }

        /// <summary>
        /// Shows a file the input bar has already uploaded and posted to the chat.
        /// </summary>
        public Task SendMessageWithImageOrDocument(DateTime dateMessage, string fileName, string url, bool isImage)
        {
            AddMessage(new Message
            {
                User = Settings.UserName,
                Text = fileName,
                Image = Settings.ProfileImage,
                DateMessage = dateMessage,
                IsMine = true,
                HasImage = isImage,
                HasDocument = !isImage,
                FileName = fileName,
                UrlFile = url
            });
            return Task.CompletedTask;
        }

        public void ShowError(string message)
        {
            PopupError.Text = message;
            PopupError.IsVisible = true;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A failed broadcast to the group.
            if (e.PropertyName == nameof(ChatPageViewModel.HasError) && viewModel.HasError)
            {
                viewModel.HasError = false;
                ShowError(viewModel.ErrMessage);
            }
        }

        private async void Images_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChatDocumentsPage(false));
        }

        private async void Pdfs_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ChatDocumentsPage(true));
        }
    }
}
