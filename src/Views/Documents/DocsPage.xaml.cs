/*
 * Lists the documents of the plan held in Settings and lets the user download one. Selecting an
 * item stores its URL and name and opens a choice popup. The download button hands a timestamped
 * file name to the platform downloader, and its completion event shows a local notification and
 * the result popup. Closing that popup also calls CloseError on the first tab's page before
 * clearing the shared error state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Core.ApiServices;
using System.Net.Http;
using zenvevan.Core.Extensions;

namespace zenvevan.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocsPage : BaseContentPage
    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        private IDownloader downloader = DependencyService.Get<IDownloader>();
        public DocsPage()
        {
            InitializeComponent();

            // Subscribed once per page instance, so each finished download raises OnFileDownloaded
            // on this page.
            downloader.OnFileDownloaded += OnFileDownloaded;
            ForceRefreshOnAppearing = true;
        }

        protected async override Task DoInitialize()
        {
            await LoadDocs();
        }

        private async Task LoadDocs()
        {
            activityIndicator.IsRunning = true;
            var planService = new PlanServices();
            var docs = await planService.GetDocumentsByIdPlan(Settings.IdPlanForDocs);
            listDocs.ItemsSource = docs;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Set by ListDocs_SelectionChanged and read by Download_Clicked, so a download needs a
        /// prior selection.
        /// </summary>
        private string urlDownload;
        private string fileName;

        /// <summary>
        /// Evento de click do botão de Download.
        /// </summary>
        private void Download_Clicked(object sender, EventArgs e)
        {
           
            var serviceRequest = new SecurityServices();
            popupDownloadOrView.IsVisible = false;
            activityIndicator.IsRunning = true;
            if (serviceRequest.RequestCurrentNetworkState())
            {
                try
                {

           
                   // The name drops its extension and the URL gives the saved file's, whatever
                   // their length: "report.pdf" gives "report" and ".pdf".
                   var fileNameSemExten = System.IO.Path.GetFileNameWithoutExtension(fileName);
                   var fileExtension = System.IO.Path.GetExtension(urlDownload);
                   // The timestamp keeps repeated downloads of one document from sharing a name;
                   // "H" has no leading zero and "FFF" drops trailing zeros.
                   downloader.DownloadFile(urlDownload, ApiConstants.DownloadFolder, $"{fileNameSemExten} - {DateTime.Now.ToString("yyyyMMdd HmmssFFF")}{fileExtension}");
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

        private void View_Clicked(object sender, EventArgs e)
        {
            popupDownloadOrView.IsVisible = false;
        }

        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Resource strings are read in the culture from Settings.
            AppResources.Culture = Settings.CultureInfo;
            if (e.FileSaved)
            {
                // Every download notification uses the same id, 100.
                NotificationRequest notification = new NotificationRequest
                {
                    NotificationId = 100,
                    Title = AppResources.download,
                    Description = AppResources.downloadSucesful + " " + e.FileName
                };
                NotificationCenter.Current.Show(notification);

                lblErrorMessage.Text = AppResources.MessageDownloadOk;

            }
            else if (Settings.HasErrorService)
            {
                lblErrorMessage.Text = Settings.MessageErrorservice;
            }
            else
            {
                lblErrorMessage.Text = AppResources.MessageGenericError;
            }
            // The popup opens in every case, success included, so lblErrorMessage also carries the
            // success text.
            activityIndicator.IsRunning = false;
            PopupDownloadError.IsVisible = true;

        }
        public void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            ((ImagePage)((TabbedPage)Parent).Children[0]).CloseError();
            CloseError();
        }
        public void CloseError()
        {
            PopupDownloadError.IsVisible = false;

            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            AppResources.Culture = Settings.CultureInfo;
            // The label goes back to the generic error text, so a later error popup starts from
            // that default.
            lblErrorMessage.Text = AppResources.MessageGenericError;
        }

        private void ListDocs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with no selection; this check
            // ignores that call, and the clearing lets the same item be picked again.
            if (listDocs.SelectedItem != null)
            {
                var doc = (DocumentViewModel)e.CurrentSelection.FirstOrDefault();
                urlDownload = doc.Url;
                this.fileName = doc.Name;
                popupDownloadOrView.IsVisible = true;
                listDocs.SelectedItem = null;

            }
        }
    }
}
