/*
 * Shows a plan's images as a grid of tappable thumbnails, opens a tapped image in a viewer popup,
 * and downloads the viewed image through the platform IDownloader service. DoInitialize calls
 * LoadImages, which rebuilds the grid from the URLs returned for Settings.IdPlanForDocs. Tapping a
 * thumbnail stores its URL in urlDownload, which Download_Clicked reads when it starts the
 * download. The result of the download arrives later through the downloader's OnFileDownloaded
 * event and is shown in the same message popup that CloseError hides and resets.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using zenvevan.Core;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Documents
{
    /// <summary>
    /// The image page class.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : Views.Base.BaseContentPage
    {
        private string urlDownloadValue;

        /// <summary>
        /// The setter compares the two strings ordinally and raises a property change only when the
        /// URL really differs.
        /// </summary>
        private string urlDownload
        {
            get { return urlDownloadValue; }
            set
            {
                if (string.Equals(urlDownloadValue, value, StringComparison.Ordinal))
                    return;
                urlDownloadValue = value;
                OnPropertyChanged(nameof(urlDownload));
            }
        }

        /// <summary>
        /// Varibale of type IDownloader to handle download file
        /// </summary>
        private IDownloader downloader = DependencyService.Get<IDownloader>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagePage"/> class.
        /// </summary>
        public ImagePage()
        {
            InitializeComponent();
            ForceRefreshOnAppearing = true;
            // Download results come back through this event rather than from DownloadFile, so
            // completion handling lives in OnFileDownloaded.
            downloader.OnFileDownloaded += OnFileDownloaded;
            Title = AppResources.lblGalery;
        }

        protected async override Task DoInitialize()
        {
            await LoadImages();
        }

        void ViewImage_Tapped(object sender, System.EventArgs e)
        {
            imvViewer.Source = ((CachedImage)sender).Source;
            // The cast relies on the thumbnail's Source being a UriImageSource, which
            // Xamarin.Forms creates when it converts an absolute URL string such as plan.Url.
            urlDownload= ((Xamarin.Forms.UriImageSource)(this.imvViewer.Source)).Uri.AbsoluteUri;
            popupLoadingView.IsVisible = true;
        }

        async System.Threading.Tasks.Task LoadImages()
        {
            activityIndicator.IsRunning = true;
            PlanServices planServices = new PlanServices();
            var imagesPlan = new List<DocumentViewModel>();
            imagesPlan = await planServices.GetImagesByIdPlan(Settings.IdPlanForDocs);

            // One recognizer is shared by every thumbnail, and ViewImage_Tapped tells them apart
            // through the sender.
            TapGestureRecognizer imagesTap = new TapGestureRecognizer();
            imagesTap.Tapped += (s, e) => ViewImage_Tapped(s, e);

            // Clearing first means each reload replaces the thumbnails instead of adding a second
            // set.
            wrapLayout.Children.Clear();

            foreach (var plan in imagesPlan)
            {
                var img = new CachedImage()
                {
                    WidthRequest = 90,
                    HeightRequest = 90,
                    LoadingPlaceholder= "gallery_30.png",
                    Source = plan.Url,                  
                };
                img.GestureRecognizers.Add(imagesTap);
                wrapLayout.Children.Add(img);
            }

            // The indicator stops once the thumbnails are added, before their pictures finish
            // loading; until then CachedImage shows the placeholder.
            activityIndicator.IsRunning = false;
        }

        void CloseViewImage_Tapped(object sender, System.EventArgs e)
        {
            imvViewer.Source = null;
            popupLoadingView.IsVisible = false;
        }

        void Download_Clicked(object sender, System.EventArgs e)
        {
            var _securityServices = new SecurityServices();
            // The viewer closes and the indicator starts, and they stay that way until the catch
            // below, the offline branch or OnFileDownloaded stops the indicator.
            popupLoadingView.IsVisible = false;
            activityIndicator.IsRunning = true;

            if (_securityServices.RequestCurrentNetworkState())
            {
                try
                {
                    // The extension is taken from the URL with its dot, so ".jpg", ".png" and
                    // ".jpeg" all keep it.
                    string ext = System.IO.Path.GetExtension(urlDownload);
                    // A new GUID name keeps repeated downloads of the same image from overwriting
                    // each other.
                    downloader.DownloadFile(urlDownload, ApiConstants.DownloadFolder, Guid.NewGuid().ToString() + ext);
                }
                catch
                {
                    // This only catches exceptions thrown while starting the download. Failures
                    // reported later arrive in OnFileDownloaded with FileSaved false.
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

        /// <summary>
        /// Show message to user when file saved or show error message.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Download</param>
        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {           
            // The culture is set again so the resource strings below use the user's chosen
            // language.
            AppResources.Culture = Settings.CultureInfo;

            // On success a local notification with the fixed id 100 is shown, and the message
            // popup shows the success text. On failure the popup prefers the service's stored
            // message over the generic one.
            if (e.FileSaved)
            {
                var notification = new Plugin.LocalNotification.NotificationRequest
                {
                    NotificationId = 100,
                    Title = AppResources.download,
                    Description = AppResources.downloadSucesful + " " + e.FileName
                };

                Plugin.LocalNotification.NotificationCenter.Current.Show(notification);
                lblErrorMessage.Text = AppResources.MessageDownloadOk;
            }
            else
                if (Settings.HasErrorService)
                    lblErrorMessage.Text = Settings.MessageErrorservice;
                else
                    lblErrorMessage.Text = AppResources.MessageGenericError;

            // Both outcomes end the same way, so the indicator always stops and the message popup
            // opens.
            activityIndicator.IsRunning = false;
            PopupDownloadImageError.IsVisible = true;
        }

        /// <summary>
        /// Handles the OnErrorClose_Clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event data.</param>
        private void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            ((DocsPage)(((TabbedPage)Parent).Children[1])).CloseError();
            // Before this, the handler casts this page's parent to a TabbedPage and closes the
            // error popup on the DocsPage at child index 1. Then it closes this page's own popup.
            CloseError();
        }

        /// <summary>
        /// Close error message.
        /// </summary>
        public void CloseError()
        {
            PopupDownloadImageError.IsVisible = false;
            // Clearing the service error flag and its message stops a stale service message from
            // showing on a later failed download.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            AppResources.Culture = Settings.CultureInfo;
            // The label goes back to the generic error text, which is the default for the next
            // time the popup opens.
            lblErrorMessage.Text = AppResources.MessageGenericError;
        }
    }
}
