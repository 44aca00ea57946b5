/*
 * Shows the documents attached to the current chat task and lets the user save one to the device.
 * Selecting an item stores its URL and name and opens a choice popup, and the download button
 * passes them to the platform downloader. Its OnFileDownloaded callback posts a local notification
 * on success and shows the result popup either way. Closing that popup clears the error state kept
 * in the app settings and also closes the error on the image page in the same tabbed parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Models.Constants;
using zenvevan.Core.ApiServices;
using zenvevan.Core;
using zenvevan.ViewModels;
using Xamarin.Essentials;
using Plugin.LocalNotification;

namespace zenvevan.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPdfsPage : zenvevan.Views.Base.BaseContentPage
    {
        /// <summary>
        /// Set by ListDocs_SelectionChanged and read by Download_Clicked, so both are null until an
        /// item has been selected.
        /// </summary>
        private string urlDownload;
        private string fileName;
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        /// <summary>
        /// Resolved once per page instance; the constructor subscribes to its completion event.
        /// </summary>
        IDownloader downloader = DependencyService.Get<IDownloader>();

        public ChatPdfsPage()
        {
            InitializeComponent();
            ForceRefreshOnAppearing = true;
            // Every download started here reports its outcome through this event rather than
            // through the DownloadFile call.
            downloader.OnFileDownloaded += OnFileDownloaded;
        }

        protected override async Task DoInitialize()
        {
            await LoadDocs();
        }

        private async Task LoadDocs()
        {
            activityIndicator.IsRunning = true;
            ChatServices chatServices = new ChatServices();

            // Documents are fetched for the task id held in Settings.IdTaskForChat.
            List<DocumentViewModel> docs = await chatServices.GetDocumentsByChatTask(Core.Helpers.Settings.IdTaskForChat);
            listDocs.ItemsSource = docs;
            activityIndicator.IsRunning = false;
        }

        private void Download_Clicked(object sender, EventArgs e)
        {
            SecurityServices securityServices = new SecurityServices();
            popupDownloadOrView.IsVisible = false;
            activityIndicator.IsRunning = true;

            // When offline no download is attempted and the popup shows the offline message
            // instead.
            if (securityServices.RequestCurrentNetworkState())
            {
                try
                {
                    // The name drops its extension and the URL gives the saved file's, whatever
                    // their length: "report.pdf" gives "report" and ".pdf".
                    var onlyFileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    var ext = System.IO.Path.GetExtension(urlDownload);
                    // H gives the hour without padding and FFF drops trailing zeros, so "report"
                    // with a ".pdf" URL is saved as "report - <stamp>.pdf", where the timestamp
                    // keeps repeated downloads of one document from sharing a name.
                    downloader.DownloadFile(urlDownload, ApiConstants.DownloadFolder, onlyFileName + " - " + DateTime.Now.ToString("yyyyMMdd HmmssFFF") + ext);
                }
                catch
                {
                    // Only exceptions thrown synchronously by DownloadFile land here; later
                    // failures arrive via OnFileDownloaded.
                    lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
                    activityIndicator.IsRunning = false;
                    PopupDownloadError.IsVisible = true;
                }
            }
            else
            {
                IsBusy = false;
                lblErrorMessage.Text = Core.Extensions.StringExtensions.OfflineModeMessage();
                activityIndicator.IsRunning = false;
                PopupDownloadError.IsVisible = true;
            }
        }

        private void View_Clicked(object sender, EventArgs e)
        {
            // Viewing only dismisses the popup.
            popupDownloadOrView.IsVisible = false;
        }

        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // The resource culture is reset before reading strings so messages follow the user's
            // chosen language.
            zenvevan.Resources.AppResources.Culture = Core.Helpers.Settings.CultureInfo;
            if (e.FileSaved)
            {
                // Every successful download uses the same notification id 100.
                var notification = new NotificationRequest
                {
                    NotificationId = 100,
                    Title = zenvevan.Resources.AppResources.download,
                    Description = zenvevan.Resources.AppResources.downloadSucesful + " " + e.FileName,
                };
                NotificationCenter.Current.Show(notification);
                lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageDownloadOk;
            }
            else
            {
                //Se trata de otro error que no corresponde a la solicitud actual
                if (Core.Helpers.Settings.HasErrorService)
                {
                    lblErrorMessage.Text = Core.Helpers.Settings.MessageErrorservice;
                }
                else
                {
                    //Si no se encontro un posible error
                    lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
                }
            }

            activityIndicator.IsRunning = false;
            // The popup is shown on success too, carrying the success message.
            PopupDownloadError.IsVisible = true;
        }

        private void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            // Since this page can be opened from the image view page: Search the page that it belongs
            var chatImagePage = ((ChatImagesPage)((TabbedPage)Parent).Children[0]);
            //Error General
            chatImagePage.CloseError();

            //Error del download
            CloseError();
        }

        public void CloseError()
        {
            PopupDownloadError.IsVisible = false;

            // Clearing these keeps a later failed download from showing a stale service message.
            Core.Helpers.Settings.HasErrorService = false;
            Core.Helpers.Settings.MessageErrorservice = string.Empty;
            zenvevan.Resources.AppResources.Culture = Core.Helpers.Settings.CultureInfo;
            // The label goes back to the generic error so the next popup starts from default text.
            lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
        }

        private void ListDocs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again; this check makes that second
            // call do nothing.
            if (listDocs.SelectedItem != null)
            {
                var document = (DocumentViewModel)e.CurrentSelection.FirstOrDefault();
                urlDownload = document.Url;
                fileName = document.Name;
                popupDownloadOrView.IsVisible = true;
                listDocs.SelectedItem = null;
            }
        }
    }
}
