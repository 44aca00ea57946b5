/*
 * Lets the user write a notification with a title, a message, a yes/no response choice and an
 * optional picked photo, then sends it through NotifyServices. The picked photo is read into a
 * byte array and kept as Base64 in the NotificationCreateViewModel, which is also the page's
 * BindingContext. When Create is tapped, that photo becomes the one attachment. Validation and
 * service errors go to lblMessageError. On success a popup is shown, and its close button pops the
 * page. The two check boxes are kept opposite and copy the choice into the view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.Controls;
using zenvevan.ViewModels;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

using System.IO;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationCreatePage : ContentPage
    {
        private ContentView MainContent;
        private ActivityIndicator activityIndicator;
        private CheckBox answerYes;
        private CheckBox answerNo;
        private Entry entTitle;
        private CustomAutoSizeEditor edtMessage;
        private CachedImage imageCreate;
        private Image hasImageCreate;
        private Image imgDeleteImage;
        private Label lblMessageError;
        private ContentView popupNotificationCreated;
        private NotificationCreateViewModel notification;

        private NotificationCreateViewModel Notification
        {
            get => notification;

            set
            {
                // Skips the change notification when the same view model is assigned again.
                if (Equals(notification, value))
                    return;

                notification = value;
                OnPropertyChanged();
            }
        }

        public NotificationCreatePage(INavigation notificationPage)
        {
            // The view model is built before InitializeComponent and set as BindingContext
            // afterwards, so bindings resolve against this instance.
            Notification = new NotificationCreateViewModel();
            InitializeComponent();
            BindingContext = Notification;
        }

        /// <summary>
        /// Does nothing when picking is unsupported or the pick returns no file, so a cancelled
        /// pick keeps any earlier image.
        /// </summary>
        private async void UploadImage_Tapped(object sender, EventArgs e)
        {
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                MediaFile file = null;
                try
                {
                    file = await CrossMedia.Current.PickPhotoAsync();
                }
                catch (Exception)
                {
                    // A refused permission or a failing picker is taken as a cancelled pick.
                }

                if (file != null)
                {
                    // The file name is the last '/'-separated segment of the picked path.
                    string[] pathParts = file.Path.Split('/');
                    int lastIndex = pathParts.Length - 1;

                    string imageName = pathParts[lastIndex];
                    // The extension is taken as the last '.' onward, e.g. "photo.2.png" gives
                    // ".png". With no '.', pos is -1 and the type is left empty.
                    int pos = imageName.LastIndexOf(".", StringComparison.Ordinal);
                    
                    Stream stream = file.GetStream();
                    byte[] byteData = new byte[stream.Length];
                    stream.Read(byteData, 0, (int) stream.Length);

                    // InsertLineBreaks breaks the Base64 text every 76 characters;
                    // Convert.FromBase64String below ignores that whitespace when building the
                    // preview.
                    var imageAsBase64 = Convert.ToBase64String(
                        byteData, 
                        Base64FormattingOptions.InsertLineBreaks);

                    Notification.ImageName = imageName;
                    Notification.ImageType = pos >= 0 ? imageName.Substring(pos) : string.Empty;
                    Notification.ImageMime = "image/jpg";
                    Notification.HasImageToUpload = true;
                    Notification.ImageToUpload = imageAsBase64;
                    // Sets all image fields before RefreshProperties so bound views update once
                    // with a consistent state.
                    Notification.RefreshProperties();

                    file.Dispose();

                    // The preview is rebuilt from the Base64 string rather than the file, which
                    // has already been disposed; each request for the stream decodes a fresh copy.
                    imageCreate.Source = ImageSource.FromStream(() =>
                        new MemoryStream(Convert.FromBase64String(imageAsBase64)));
                    imgDeleteImage.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Removes the picked image by clearing every upload field back to the no-image state and
        /// restoring the gallery icon.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Notification.ImageToUpload = string.Empty;
            Notification.ImageName = string.Empty;
            Notification.ImageType = string.Empty;
            Notification.ImageMime = string.Empty;
            Notification.HasImageToUpload = false;
            imageCreate.Source = ApiConstants.IconGallery;
            Notification.RefreshProperties();
            imgDeleteImage.IsVisible = false;
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Create_Clicked(object sender, EventArgs e)
        {
            // Applies the stored culture first, so every AppResources text shown below uses the
            // user's language.
            AppResources.Culture = Core.Helpers.Settings.CultureInfo;

            // Both fields must hold non-whitespace text. If both are empty, the title message wins
            // because the title check comes first.
            if (!string.IsNullOrWhiteSpace(entTitle.Text) && !string.IsNullOrWhiteSpace(edtMessage.Text))
            {
                activityIndicator.IsRunning = true;
                NotifyServices notifyServices = new NotifyServices();
                // With no image the list stays empty, so the service still receives a list, never
                // null.
                List<Document> attachments = new List<Document>();

                if (Notification.HasImageToUpload)
                {
                    attachments.Add(new Document()
                    {
                        Name = Notification.ImageName,
                        CreationDate = DateTime.Now,
                        File = new Models.File()
                        {
                            Id = 0,
                            MimeType = Notification.ImageMime,
                            Extension = Notification.ImageType,
                            Data = Notification.ImageToUpload
                        }
                    });
                }

                var save = await notifyServices.SaveNotificationAsync(
                    entTitle.Text,
                    edtMessage.Text,
                    answerYes.IsChecked,
                    attachments);
                
                activityIndicator.IsRunning = false;

                if (save)
                {
                    Notification.Succesful = true;
                    popupNotificationCreated.IsVisible = true;
                }
                else if(Core.Helpers.Settings.HasErrorService)
                {
                    lblMessageError.Text = Core.Helpers.Settings.MessageErrorservice;
                    Core.Helpers.Settings.HasErrorService = false;
                    Core.Helpers.Settings.MessageErrorservice = string.Empty;
                }
                else
                {
                    lblMessageError.Text = AppResources.MessageGenericError;
                } 

                activityIndicator.IsRunning = false;
            }
            else if(string.IsNullOrWhiteSpace(entTitle.Text))
            {
                lblMessageError.Text = AppResources.lblNotificationTitleMissing;
            }
            else
            {
                lblMessageError.Text = AppResources.lblNotificationError;
            }
        }

        /// <summary>
        /// Hides the success popup before leaving the page.
        /// </summary>
        private async void OnClose_Clicked(object sender, EventArgs e)
        {
            popupNotificationCreated.IsVisible = false;
            await Navigation.PopAsync();
        }
        
        /// <summary>
        /// Waits until the alert is dismissed before running the callback; a null callback is
        /// skipped.
        /// </summary>
        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }

        /// <summary>
        /// Keeps the boxes opposite. Setting the other box fires its handler, which writes the same
        /// value back here; CheckedChanged only fires on a real change, so the exchange stops after
        /// one round. For example, checking No sets WithResponse false and clears Yes.
        /// </summary>
        private void answerNo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            Notification.WithResponse = !answerNo.IsChecked;
            answerYes.IsEnabled = false;
            answerYes.IsChecked = !answerNo.IsChecked;
            answerYes.IsEnabled = true;
        }

        /// <summary>
        /// Same as the No handler with the roles swapped: checking Yes sets WithResponse true and
        /// clears No.
        /// </summary>
        private void answerYes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            Notification.WithResponse = answerYes.IsChecked;
            answerNo.IsEnabled = false;
            answerNo.IsChecked = !answerYes.IsChecked;
            answerNo.IsEnabled = true;
        }
    }
}
