/*
 * Shows the documents of one task in a list and lets the user download a chosen one through a
 * platform downloader. Picking a row stores its url and name and opens a download-or-view popup.
 * Download_Clicked checks the network and starts the download, and the downloader's
 * OnFileDownloaded event reports the outcome in the error popup. Closing that popup also clears
 * the service error values held in Settings.
 */
using Plugin.LocalNotification;
using zenvevan.Core;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace zenvevan.Views.Tasks
{
    /// <summary>
    /// DocsPage
    /// </summary>
    public partial class DocsPage : BaseContentPage
    {
        /// <summary>
        /// Set by ListDocs_SelectionChanged and read by Download_Clicked; null until a row has been
        /// picked.
        /// </summary>
        private string urlDownload;
        private string fileName;

        IDownloader downloader = DependencyService.Get<IDownloader>();

        MainPage RootPage => Application.Current.MainPage as MainPage;

        public DocsPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            // The download outcome arrives through this event rather than from DownloadFile, so
            // the popup is updated in OnFileDownloaded.
            downloader.OnFileDownloaded += OnFileDownloaded;

            ForceRefreshOnAppearing = true;
        }

        protected override async Task DoInitialize()
        {
            await LoadDocs();
        }

        async Task LoadDocs()
        {
            activityIndicator.IsRunning = true;

            TaskServices taskServices = new TaskServices();

            // The task id and active flag are read from Settings, not passed to this page.
            var documents = await taskServices.GetDocumentsByIdTask(Settings.IdTaskForDocs, Settings.IsActiveTask);
            listDocs.ItemsSource = documents;

            activityIndicator.IsRunning = false;
        }

        void Download_Clicked(object sender, EventArgs e)
        {
            SecurityServices securityServices = new SecurityServices();

            popupDownloadOrView.IsVisible = false;
            activityIndicator.IsRunning = true;

            // When offline, the offline message is shown in the same popup used for errors.
            if (securityServices.RequestCurrentNetworkState())
            {
                try
                {
                    // Drops the extension, whatever its length: "report.pdf" gives "report".
                    // A failure here is caught, and the catch shows the generic error.
                    string nameForSave = Path.GetFileNameWithoutExtension(fileName);

                    // The extension comes from the url, not the stored name: a url ending "a.pdf"
                    // with name "report.docx" saves as "report - … .pdf".
                    string extention = Path.GetExtension(urlDownload);

                    // The timestamp keeps repeated downloads from sharing a name; "H" has no
                    // leading zero and "FFF" drops trailing zeros, so 09:05:03.120 gives
                    // "9050312".
                    downloader.DownloadFile(urlDownload, Models.Constants.ApiConstants.DownloadFolder, nameForSave + " - " + DateTime.Now.ToString("yyyyMMdd HmmssFFF") + extention);
                }
                catch
                {
                    lblErrorMessage.Text = AppResources.MessageGenericError;

                    activityIndicator.IsRunning = false;
                    PopupDownloadError.IsVisible = true;
                }
            }
            else
            {
                IsBusy = false;

                lblErrorMessage.Text = StringExtensions.OfflineModeMessage();

                activityIndicator.IsRunning = false;
                PopupDownloadError.IsVisible = true;
            }
        }

        void View_Clicked(object sender, EventArgs e)
        {
            popupDownloadOrView.IsVisible = false;
        }

        void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // The culture is set before the resource strings are read, since their text follows
            // AppResources.Culture.
            AppResources.Culture = Settings.CultureInfo;

            // A saved file raises a local notification and shows success; otherwise a service
            // message stored in Settings takes precedence over the generic error.
            if (e.FileSaved == true)
            {
                var notification = new NotificationRequest
                {
                    NotificationId = 100,
                    Title = AppResources.download,
                    Description = AppResources.downloadSucesful + " " + e.FileName
                };
                NotificationCenter.Current.Show(notification);

                lblErrorMessage.Text = AppResources.MessageDownloadOk;
            }
            else if (Settings.HasErrorService == true)
            {
                lblErrorMessage.Text = Settings.MessageErrorservice;
            }
            else
            {
                lblErrorMessage.Text = AppResources.MessageGenericError;
            }

            activityIndicator.IsRunning = false;
            PopupDownloadError.IsVisible = true;
        }

        /// <summary>
        /// Assumes this page sits in a TabbedPage whose first child is an ImagesPage; otherwise the
        /// casts throw.
        /// </summary>
        public void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            ((ImagesPage)((TabbedPage)Parent).Children[0]).CloseError();

            CloseError();
        }

        public void CloseError()
        {
            PopupDownloadError.IsVisible = false;

            // Cleared so a later failed download does not show an old service message.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            AppResources.Culture = Settings.CultureInfo;
            lblErrorMessage.Text = AppResources.MessageGenericError;
        }

        void ListDocs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listDocs.SelectedItem != null)
            {
                DocumentViewModel item = (DocumentViewModel)e.CurrentSelection.FirstOrDefault();
                urlDownload = item.Url;
                fileName = item.Name;
                popupDownloadOrView.IsVisible = true;

                // Clearing the selection lets the same row be picked again; the change this causes
                // is ignored by the null check above.
                listDocs.SelectedItem = null;
            }
        }
    }
}
