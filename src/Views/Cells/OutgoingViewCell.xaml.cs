/*
 * Starts a download when a document label or image in an outgoing-message cell is tapped, shows a
 * progress layout next to it, and posts a local notification when the downloader reports the
 * result. Both tap handlers store the tapped element's sibling layout in one field, and the
 * completion handler hides it, so a newer tap replaces the layout that will be hidden. The cell
 * subscribes to the downloader event when built and again on appearing, and unsubscribes on
 * disappearing.
 */
using FFImageLoading.Forms;
using zenvevan.Core;
using zenvevan.Models.Constants;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingViewCell : ViewCell
    {
        IDownloader downloader = DependencyService.Get<IDownloader>();

        /// <summary>
        /// Holds the layout shown by the latest tap; it starts as a detached layout, so hiding it
        /// before any tap has no visible effect.
        /// </summary>
        StackLayout downloading = new StackLayout();
        public OutgoingViewCell()
        {
            InitializeComponent();
            downloader.OnFileDownloaded += OnFileDownloaded;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding leaves one subscription even though the constructor already
            // subscribed, so each download result gives one notification from this cell.
            downloader.OnFileDownloaded -= OnFileDownloaded;
            downloader.OnFileDownloaded += OnFileDownloaded;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            downloader.OnFileDownloaded -= OnFileDownloaded;
        }

        private void DocumentDownload_Tapped(object sender, EventArgs e)
        {
            try
            {
                Label tappedLabel = (Label)sender;
                // Expects the label's parent to be a StackLayout whose second child is the
                // progress layout; any other shape throws, and the empty catch ignores the error.
                downloading = (StackLayout)((StackLayout)tappedLabel.Parent).Children[1];
                downloading.IsVisible = true;
                // FileInfo is used only to read the extension from the URL; it is lower-cased, so
                // ".PDF" matches the ".pdf" branch.
                FileInfo fileInf = new FileInfo(((Models.Message)tappedLabel.BindingContext).UrlFile);
                string fileExt = fileInf.Extension.ToLowerInvariant();
             
                // Each supported extension keeps its own suffix on a GUID name, so "report.PDF" is
                // saved as "<guid>.pdf"; any other extension hides the layout again and starts no
                // download.
                if (fileExt == ".pdf")
                {
                    downloader.DownloadFile(((Models.Message)tappedLabel.BindingContext).UrlFile, ApiConstants.DownloadFolder, string.Format("{0}.pdf", Guid.NewGuid()));
                }
                else if (fileExt == ".jpg")
                {
                    downloader.DownloadFile(((Models.Message)tappedLabel.BindingContext).UrlFile, ApiConstants.DownloadFolder, string.Format("{0}.jpg", Guid.NewGuid()));
                }
                else if (fileExt == ".jpeg")
                {
                    downloader.DownloadFile(((Models.Message)tappedLabel.BindingContext).UrlFile, ApiConstants.DownloadFolder, string.Format("{0}.jpeg", Guid.NewGuid()));
                }
                else if (fileExt == ".png")
                {
                    downloader.DownloadFile(((Models.Message)tappedLabel.BindingContext).UrlFile, ApiConstants.DownloadFolder, string.Format("{0}.png", Guid.NewGuid()));
                }
                else
                {
                    downloading.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }

        private void ImageDownload_Tapped(object sender, EventArgs e)
        {
            try
            {
                CachedImage tappedImage = (CachedImage)sender;
                 downloading = (StackLayout)((StackLayout)tappedImage.Parent).Children[1];
                downloading.IsVisible = true;
                // Only a UriImageSource gets past this cast, and the saved name always ends in
                // .jpg whatever the URL's extension.
                var imageSource = (UriImageSource)tappedImage.Source;
                downloader.DownloadFile(imageSource.Uri.AbsoluteUri, ApiConstants.DownloadFolder, string.Format("{0}.jpg", Guid.NewGuid()));
            }
            catch (Exception)
            {

            }
        }
        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Hides whichever layout the latest tap stored, which may not belong to the file that
            // just finished.
            downloading.IsVisible = false;

            // Both outcomes use notification id 100; only the success text includes the saved file
            // name.
            if (e.FileSaved)
            {
                Plugin.LocalNotification.NotificationRequest request = new Plugin.LocalNotification.NotificationRequest
                {
                    NotificationId = 100,
                    Title = Resources.AppResources.download,
                    Description = Resources.AppResources.downloadSucesful + " " + e.FileName
                };
                Plugin.LocalNotification.NotificationCenter.Current.Show(request);
            }
            else
            {
                Plugin.LocalNotification.NotificationRequest request = new Plugin.LocalNotification.NotificationRequest
                {
                    NotificationId = 100,
                    Title = Resources.AppResources.download,
                    Description = Resources.AppResources.downloadError
                };
                Plugin.LocalNotification.NotificationCenter.Current.Show(request);
            }
           
        }
    }
}
