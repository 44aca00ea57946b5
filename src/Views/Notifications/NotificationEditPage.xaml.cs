/*
 * Edits an existing notification chosen by a code. The constructor stores the code and starts an
 * async load that fetches the notification, binds it and sets the response radios and the image
 * preview. Picking or deleting a photo changes the image fields on the shared Notification view
 * model. Update_Clicked turns those fields into a document list and sends the update. On success a
 * popup appears, and its close button pops the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zenvevan.Core.ApiServices;
using zenvevan.Models;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    /// <summary>
    /// Edit Notification Page
    /// </summary>

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationEditPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used both for loading and for the update call.
        /// </summary>
        readonly NotifyServices notifyServices;

        string _code;

        string Code
        {
            get { return _code; }
            set
            {
                // Ordinal comparison means assigning the same code raises no property-change
                // notification.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                    return;

                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        NotificationCreateViewModel _Notification;

        NotificationCreateViewModel Notification
        {
            get { return _Notification; }
            set
            {
                // Assigning a value that Equals the current one is ignored, so no change
                // notification fires.
                if (Equals(_Notification, value))
                    return;

                _Notification = value;
                OnPropertyChanged(nameof(Notification));
            }
        }

        /// <summary>
        /// Initializes a new instance of the NotificationEditPage class.
        /// </summary>
        public NotificationEditPage(string code)
        {
            InitializeComponent();
            notifyServices = new NotifyServices();
            Code = code;
            // LoadNotifications is async void, so the constructor returns before the fetched data
            // arrives.
            LoadNotifications();
        }

        /// <summary>
        /// Loads the notifications.
        /// </summary>
        private async void LoadNotifications()
        {
            // A placeholder keeps Notification non-null while the fetch is awaited, so handlers
            // that check for null still run against an empty model meanwhile.
            Notification = new NotificationCreateViewModel();
            Notification = await notifyServices.GetNotificationByCodeAsync(Code);

            this.BindingContext = Notification;
            // Setting the radios fires their CheckedChanged handlers, which write WithResponse
            // back from the radios. Because both radios match the fetched value, the model stays
            // unchanged.
            answerNo.IsChecked = !Notification.WithResponse;
            answerYes.IsChecked = Notification.WithResponse;
            if (string.IsNullOrEmpty(Notification.ImageUrl))
            {
                // With no stored image URL the gallery icon is shown and the delete icon is not
                // made visible.
                imageCreate.Source = ApiConstants.IconGallery;
            }
            else
            {
                imageCreate.Source = ImageSource.FromUri(new Uri(Notification.ImageUrl));
                imgDeleteImage.IsVisible = true;
            }
        }

        /// <summary>
        /// Opens gallery.
        /// </summary>
        async void UploadImage_Tapped(object sender, EventArgs e)
        {
            // When the device cannot pick photos, tapping does nothing.
            if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                Plugin.Media.Abstractions.MediaFile mediaFile = null;
                try
                {
                    mediaFile = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(null);
                }
                catch (Exception)
                {
                    // A refused permission or a failing picker is taken as a cancelled pick.
                }

                if (mediaFile is object)
                {
                    // The file name is the last '/'-separated segment, e.g.
                    // "/storage/DCIM/pic.jpg" gives "pic.jpg".
                    string[] pathValues = mediaFile.Path.Split('/');
                    int lastIndex = pathValues.Length - 1;
                    string namePhoto = pathValues[lastIndex];
                    // dotIndex is the index of the last dot; Substring(dotIndex) then yields the
                    // extension with its dot, e.g. ".jpg". A name without a dot gives -1, and the
                    // type is left empty.
                    int dotIndex = namePhoto.LastIndexOf('.');
                    var imagestream = mediaFile.GetStream();
                    Byte[] bytes = new Byte[imagestream.Length];
                    imagestream.Read(bytes, 0, (int)imagestream.Length);
                    string base64Image = Convert.ToBase64String(bytes);
                    Notification.ImageToUpload = base64Image;
                    Notification.ImageName = namePhoto;
                    Notification.ImageType = dotIndex >= 0 ? namePhoto.Substring(dotIndex) : string.Empty;
                    Notification.ImageMime = "image/png";
                    Notification.HasImageToUpload = true;
                    mediaFile.Dispose();
                    // The preview factory decodes the saved base64 string, so it creates a fresh
                    // stream on each call and does not depend on the media file disposed just
                    // above.
                    imageCreate.Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(Convert.FromBase64String(base64Image)); });
                    imgDeleteImage.IsVisible = true;
                    // ChangeImage marks the image as replaced, and a DocumentImageId of 0 drops
                    // the old stored document. Update_Clicked then sends the new data instead of
                    // the old Id.
                    Notification.ChangeImage = true;
                    Notification.DocumentImageId = 0;
                }
            }
        }

        /// <summary>
        /// Delete photo 
        /// </summary>
        void DeleteImageTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Notification.ImageToUpload = string.Empty;
            Notification.ImageName = string.Empty;
            Notification.ImageType = string.Empty;
            Notification.ImageMime = string.Empty;
            Notification.HasImageToUpload = false;
            // ChangeImage true with HasImageToUpload false matches neither branch in
            // Update_Clicked, so the update goes out with an empty document list.
            Notification.ChangeImage = true;
            imageCreate.Source = ApiConstants.IconGallery;
            imgDeleteImage.IsVisible = false;
        }

        /// <summary>
        /// Clicked to update Notification.
        /// </summary>
        async void Update_Clicked(System.Object sender, System.EventArgs e)
        {
            // Both the title and the message must be non-empty before anything is sent. Otherwise
            // only an error label is set, and a missing title takes priority over a missing
            // message.
            if (!string.IsNullOrEmpty(entTitle.Text) && !string.IsNullOrEmpty(edtMessage.Text))
            {
                activityIndicator.IsRunning = true;
                List<Document> _files = new List<Document>();
                // There are three cases. A newly picked image sends a full document with its
                // base64 data. An unchanged stored image, e.g. DocumentImageId 12 with ChangeImage
                // false, sends a document holding only Id 12. Any other state sends no documents.
                if (Notification.HasImageToUpload && Notification.ChangeImage)
                {
                    _files.Add(new Document()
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
                else if (Notification.DocumentImageId > 0 && !Notification.ChangeImage)
                {
                    _files.Add(new Document() { Id=Notification.DocumentImageId,File = new Models.File() });
                }

                // The response flag comes straight from the Yes radio, and the code identifies the
                // notification alongside its id.
                var response = await notifyServices.UpdateNotificationAsync(Notification.IdNotification, Code,  entTitle.Text, edtMessage.Text, answerYes.IsChecked, _files);
                activityIndicator.IsRunning = false;
                // The indicator is stopped before branching, so it stops on both success and
                // failure.
                if (response)
                {
                    Notification.Succesful = true;
                    popupNotificationUpdated.IsVisible = true;
                }
                else
                {
                    // A service failure may leave a message in the shared settings. It is shown
                    // once and then cleared, so a later error does not reuse it.
                    if (Core.Helpers.Settings.HasErrorService == true)
                    {
                        lblMessageError.Text = Core.Helpers.Settings.MessageErrorservice;
                        Core.Helpers.Settings.HasErrorService = false;
                        Core.Helpers.Settings.MessageErrorservice = string.Empty;
                    }
                    else
                    {
                        // Without a stored service message, the generic error text is shown.
                        lblMessageError.Text = AppResources.MessageGenericError;
                    }
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(entTitle.Text) == true)
                    lblMessageError.Text = AppResources.lblNotificationTitleMissing;
                else
                    lblMessageError.Text = AppResources.lblNotificationError;
            }

        }

        /// <summary>
        /// Event to close the popup.
        /// </summary>
        async void OnClose_Clicked(object sender, System.EventArgs e)
        {
            // The popup is hidden before the page is popped from the navigation stack.
            popupNotificationUpdated.IsVisible = false;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="message">Message.</param>
        /// <param name="title">Title.</param>
        /// <param name="buttonText">Button text.</param>
        /// <param name="afterHideCallback">After hide callback.</param>
        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            // The callback runs only after the alert is dismissed, and a null callback is skipped.
            afterHideCallback?.Invoke();
        }

        /// <summary>
        /// Together with answerYes_CheckedChanged, this keeps the two radios opposite and mirrors
        /// them into WithResponse. Checking No sets Yes to false. The Yes handler then tries to set
        /// No to true, which it already is, so the chain stops.
        /// </summary>
        void answerNo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (Notification == null)
                return;
            Notification.WithResponse = !answerNo.IsChecked;
            answerYes.IsEnabled = false;
            answerYes.IsChecked = !answerNo.IsChecked;
            answerYes.IsEnabled = true;
        }

        void answerYes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (Notification == null)
                return;
            // Yes is the source of truth here. Setting No to the opposite fires the No handler,
            // which writes the same WithResponse value back.
            Notification.WithResponse = answerYes.IsChecked;
            answerNo.IsEnabled = false;
            answerNo.IsChecked = !answerYes.IsChecked;
            answerNo.IsEnabled = true;
        }
    }
}
