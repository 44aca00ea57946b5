/*
 * Shows the images attached to the chat task whose id is in Settings.IdTaskForChat as 90x90
 * thumbnails, and lets the user view one and download it. Tapping a thumbnail puts its source in a
 * popup viewer and stores its URL in urlDownload, which Download_Clicked later passes to the
 * platform downloader. The result of a download comes back through the downloader's
 * OnFileDownloaded event, which fills and opens the same message popup that Download_Clicked uses
 * for its own errors. Closing that popup also clears the error state shared through Settings and
 * closes the popup on the sibling PDF tab.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using zenvevan.Core;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatImagesPage : BaseContentPage
    {
        private string _urlDownload;

        private string urlDownload
        {
            get
            {
                return this._urlDownload;
            }
            set
            {
                // Ordinal comparison means property-changed is raised only when the URL text
                // really changes.
                if (string.Equals(this._urlDownload, value, global::System.StringComparison.Ordinal))
                {
                    return;
                }
                this._urlDownload = value;
                this.OnPropertyChanged("urlDownload");
            }
        }

        public ChatImagesPage()
        {
            InitializeComponent();

            ForceRefreshOnAppearing = true;

            // The downloader field initializer runs before this constructor body, so the field is
            // already assigned when the handler is attached.
            downloader.OnFileDownloaded += OnFileDownloaded;
        
            Title = AppResources.lblGalery;
        }

        readonly Core.IDownloader downloader =
           DependencyService.Get<Core.IDownloader>();

        protected override async Task DoInitialize()
        {
            await LoadImages();
        }

        private void ViewImage_Tapped(object sender, EventArgs e)
        {
            imvViewer.Source = ((CachedImage)sender).Source;
            // The cast expects a UriImageSource, which Xamarin.Forms creates from a string source
            // when the URL is absolute.
            var pathFile = ((UriImageSource)imvViewer.Source).Uri;
            urlDownload = pathFile.AbsoluteUri;

            popupLoadingView.IsVisible = true;
        }

        private async Task LoadImages()
        {
            activityIndicator.IsRunning = true;
            var chatServices = new ChatServices();
            var listImages = new List<DocumentViewModel>();
            listImages = await chatServices.GetImagesByChatTask(Settings.IdTaskForChat);

            // One recognizer is shared by every thumbnail, and its sender tells which image was
            // tapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ViewImage_Tapped;

            // Clearing first keeps repeated loads from adding duplicate thumbnails.
            wrapLayout.Children.Clear();
            foreach (var image in listImages)
            {
                var cachedImage = new CachedImage
                {
                    WidthRequest = 90,
                    HeightRequest = 90,
                    LoadingPlaceholder = "gallery_30.png",
                    Source = image.Url
                };
                cachedImage.GestureRecognizers.Add(tapGestureRecognizer);
                wrapLayout.Children.Add(cachedImage);
            }

            activityIndicator.IsRunning = false;
        }

        private void CloseViewImage_Tapped(object sender, EventArgs e)
        {
            //Limpiando la imagen que se muestra en en el popup
            imvViewer.Source = null;
            popupLoadingView.IsVisible = false;
        }

        private void Download_Clicked(object sender, EventArgs ea)
        {
            var service = new SecurityServices();
            popupLoadingView.IsVisible = false;
            activityIndicator.IsRunning = true;
            if (service.RequestCurrentNetworkState())

            {
                try
                {
                    // Only the path part is used, so a query string is ignored: an AbsolutePath of
                    // "/files/photo.jpg" gives ".jpg".
                    string extension = System.IO.Path.GetExtension(new Uri(urlDownload).AbsolutePath);


                    // A new GUID name means repeated downloads of one image never overwrite each
                    // other while keeping the file type.
                    downloader.DownloadFile(urlDownload, ApiConstants.DownloadFolder, Guid.NewGuid().ToString() + extension);
                
                }

                catch
                {
                    // Only errors thrown while starting the download land here, such as a
                    // malformed URL; the later outcome arrives through OnFileDownloaded.
                    lblErrorMessage.Text = AppResources.MessageGenericError;
                    activityIndicator.IsRunning = false;
                    PopupDownloadImageError.IsVisible = true;
                }
            }
            else
            {
                IsBusy = false;
                lblErrorMessage.Text = StringExtensions.OfflineModeMessage();
                activityIndicator.IsRunning = false;
                PopupDownloadImageError.IsVisible = true;
            }
        }
        void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // The culture is set again before any resource strings are read, so messages use the
            // user's chosen language.
            AppResources.Culture = Settings.CultureInfo;
            if (e.FileSaved)
            {
                var notification = new NotificationRequest
                {
                    NotificationId = 100,
                    Title = AppResources.download,
                    Description = AppResources.downloadSucesful + " " + e.FileName,

                };

                NotificationCenter.Current.Show(notification);
                // The success text goes into the same popup used for errors, which is opened at
                // the end of this handler.
                lblErrorMessage.Text = AppResources.MessageDownloadOk;
               
            }
            else
            {
                // A service error message stored in Settings is preferred over the generic
                // message.
                if (Settings.HasErrorService)
                {
                    lblErrorMessage.Text = Settings.MessageErrorservice;
                }
                else
                {
                    lblErrorMessage.Text = AppResources.MessageGenericError;
                }
                
            }

            activityIndicator.IsRunning = false;
            PopupDownloadImageError.IsVisible = true;
        }

        void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            // This assumes the parent is a TabbedPage whose second child is a ChatPdfsPage;
            // otherwise the cast throws.
            ChatPdfsPage pdf = (ChatPdfsPage)((TabbedPage)this.Parent).Children[1];
            pdf.CloseError();

            CloseError();
        }

        public void CloseError()
        {
            PopupDownloadImageError.IsVisible = false;
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            AppResources.Culture = Settings.CultureInfo;
            // The label is reset to the generic error text, so the next popup starts from that
            // default.
            lblErrorMessage.Text = AppResources.MessageGenericError;
        }
    }
}
