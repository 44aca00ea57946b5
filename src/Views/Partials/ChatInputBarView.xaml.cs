/*
 * Runs the chat page's input bar: it sends typed text, and it picks a document or a gallery photo,
 * uploads it and posts it as a chat message. Each handler finds the current ChatPage by casting
 * through the app's MasterDetailPage and the NavigationPage in its detail, and reads the
 * ChatPageViewModel from BindingContext. Both upload handlers follow one order: LoadFile shows a
 * loading entry, ChatServices.SendDocument uploads the file, the picked file is disposed,
 * LoadFileRemove clears the entry, the message is shown, and SendDocCommand runs with a
 * MessageDocModel. Failures are reported through the page's ShowError.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using zenvevan.Controls;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models.Chat;
using zenvevan.Resources;
using zenvevan.ViewModels;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace zenvevan.Views.Partials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatInputBarView : ContentView
    {
        /// <summary>
        /// A new ChatServices is assigned here at the start of each upload.
        /// </summary>
        private ChatServices chatServices;

        private FileData _file;
        public FileData File
        {
            get => _file;
            set
            {
                // Change notification is raised only when the new value differs by Equals, so
                // setting the same file again does nothing.
                if (Equals(_file, value))
                {
                    return;
                }

                _file = value;
                OnPropertyChanged(nameof(File));
            }
        }

        private MediaFile _image;

        public MediaFile Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        public ChatInputBarView()
        {
            InitializeComponent();
            // On iOS the view's height request follows the text input's actual Height, so the bar
            // grows with the input.
            if (Device.RuntimePlatform == "iOS")
            {
                SetBinding(HeightRequestProperty, new Binding(nameof(chatTextInput.Height), source: chatTextInput));
            }
        }

        public async void OnText(object sender, EventArgs e)
        {
            try
            {
                // These direct casts throw if the page layout is different. The catch below looks
                // up the page again with `as` casts, so ShowError is then skipped instead of
                // throwing a second time.
                var chat = (ChatPage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
                var vm = (ChatPageViewModel)BindingContext;

                if (!string.IsNullOrWhiteSpace(vm.TextToSend))
                {
                    // One timestamp goes to both SendCommand and SendMessage, so the view model
                    // and the page date the message alike. The text is copied before the command
                    // runs.
                    var now = DateTime.Now;
                    var sendText = vm.TextToSend;
                    vm.SendCommand.Execute(now);
                    await chat.SendMessage(now, sendText);
                }
                
                // Focus returns to the input after both success and failure, so the user can keep
                // typing.
                chatTextInput.Focus();
            }
            catch (Exception ex)
            {
                var chat = ((Application.Current.MainPage as MasterDetailPage)?.Detail as NavigationPage)?.CurrentPage as ChatPage;
                chat?.ShowError(ex.Message);
                chatTextInput.Focus();
            }
        }

        public void UnFocusEntry()
        {
            chatTextInput?.Unfocus();
        }

        private async void OnFile(object sender, EventArgs args)
        {
            // These casts are outside the try, so a different page layout throws from this async
            // void handler and never reaches ShowError.
            var mainPage = (MasterDetailPage)Application.Current.MainPage;
            var chat = (ChatPage)((NavigationPage)mainPage.Detail).CurrentPage;
            try
            {

                // A null result means no file was picked, and nothing else happens.
                FileData fileData = await CrossFilePicker.Current.PickFile();
                if (fileData != null)
                {
                    var stream = fileData.GetStream();
                    var fileName = fileData.FileName;

                    chatServices = new ChatServices();
                    var now = DateTime.Now;

                    // The same `now` keys the loading entry and later dates the message and the
                    // model.
                    chat.LoadFile(now, fileData.FileName);
                    string url;
                    string extension = Path.GetExtension(fileName)?.ToLowerInvariant();
                    
                    // The extension is lower-cased first, so "photo.JPG" or "doc.PDF" are accepted
                    // like their lower-case forms.
                    if (extension == ".pdf")
                    {
                        url = await chatServices.SendDocument(stream, fileName, ".pdf", "application/pdf",
                            Settings.IdTaskForChat,now);
                    }
                    else if (extension == ".jpg")
                    {
                        url = await chatServices.SendDocument(stream, fileName, ".jpg",
                            "image/jpg",Settings.IdTaskForChat,now);
                    }
                    else if (extension == ".jpeg")
                    {
                        url = await chatServices.SendDocument(stream, fileName, ".jpeg",
                            "image/jpeg",Settings.IdTaskForChat,now);
                    }
                    else if (extension == ".png")
                    {
                        url = await chatServices.SendDocument(stream, fileName, ".png",
                            "image/png",Settings.IdTaskForChat,now);
                    }
                    else
                    {
                        // Any other extension, or a file with none, ends up here. The catch then
                        // shows AppResources.UnsupportedFileType through ShowError.
                        throw new ApplicationException(AppResources.UnsupportedFileType);
                    }

                    fileData.Dispose();
                    
                    chat.LoadFileRemove();
                    
                    // false marks the message as a document rather than an image.
                    await chat.SendMessageWithImageOrDocument(now, fileName, url, false);

                    var model = new MessageDocModel()
                    {
                        DateMessage = now,
                        FileName = fileName,
                        FileUrl = url,
                        IsImage = false
                    };
                    var vm = (ChatPageViewModel)BindingContext;

                    vm.SendDocCommand.Execute(model);
                }
            }
            catch (Exception ex)
            {
                chat.ShowError(ex.Message);
            }
        }

        private async void OnImage(object sender, EventArgs args)
        {
            var mainPage = (MasterDetailPage)Application.Current.MainPage;
            var chat = (ChatPage)((NavigationPage)mainPage.Detail).CurrentPage;
            try
            {
                // Initialize must finish before IsPickPhotoSupported is read.
                await CrossMedia.Current.Initialize();

                // Where photo picking is unsupported, the handler returns without showing any
                // message.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    return;
                }

                MediaFile file = await CrossMedia.Current.PickPhotoAsync();
                if (file == null)
                {
                    return;
                }

                var stream = file.GetStream();
                var fileName = Path.GetFileName(file.Path);
                // The extension is taken from the path with its case kept and passed on as it is.
                // Every photo is sent with the content type "image/jpg".
                var extension = Path.GetExtension(file.Path);

                chatServices = new ChatServices();
                var now = DateTime.Now;

                chat.LoadFile(now, fileName);
                var url = await chatServices.SendDocument(stream, fileName, extension, "image/jpg",Settings.IdTaskForChat, now);

                file.Dispose();
                chat.LoadFileRemove();
                // true marks the message as an image, and the model below matches it.
                await chat.SendMessageWithImageOrDocument(now, fileName, url, true);

                var model = new MessageDocModel()
                {
                    DateMessage = now,
                    FileName = fileName,
                    FileUrl = url,
                    IsImage = true
                };
                var vm = (ChatPageViewModel)BindingContext;

                vm.SendDocCommand.Execute(model);
            }
            catch (Exception ex)
            {
                chat.ShowError(ex.Message);
            }
        }
    }
}
