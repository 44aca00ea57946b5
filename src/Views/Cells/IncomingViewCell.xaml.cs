/*
 * Lets the user save a file or image attached to a received message. Tapping the attachment shows
 * a progress element next to it and asks the shared downloader to store the file in the download
 * folder under a new GUID name. When the downloader raises its completion event, the cell hides
 * that element and shows a local notification saying whether the file was saved. The cell
 * subscribes to that event when it is built and when it appears, and unsubscribes when it
 * disappears.
 */
using zenvevan.Core;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotification;

namespace zenvevan.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncomingViewCell : ViewCell
    {
        IDownloader downloader = DependencyService.Get<IDownloader>();
        /// <summary>
        /// Refers to the progress element of the attachment that was tapped most recently. The
        /// completion handler hides whatever this field refers to when the event arrives.
        /// </summary>
        private StackLayout downloading = new StackLayout();

        public IncomingViewCell()
        {
            InitializeComponent();
            // Subscribing here attaches the handler before the cell appears for the first time.
            downloader.OnFileDownloaded += OnFileDownloaded;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing the handler before adding it keeps this cell to one subscription, because
            // the constructor has already added one and OnAppearing can run more than once.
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
                var tapped = (Label)sender;

                // The label must sit in a StackLayout whose second child (index 1) is the progress
                // layout. Any other layout makes the cast or the index throw, and the catch below
                // absorbs that.
                downloading =(StackLayout) ((StackLayout)tapped.Parent).Children[1];
                downloading.IsVisible = true;

                // FileInfo is used only to read the extension after the last dot of the URL. It is
                // lower-cased, so ".PDF" downloads as ".pdf" does; other types or URLs with a query
                // string start no download.
                System.IO.FileInfo fi = new System.IO.FileInfo(((Models.Message)tapped.BindingContext).UrlFile);
                string ext = fi.Extension.ToLowerInvariant();

                // The saved name keeps the extension of the URL. For example, Report.PDF gives
                // .pdf and is saved as <guid>.pdf.
                if (ext == ".pdf")
                {
                    downloader.DownloadFile(((Models.Message)tapped.BindingContext).UrlFile,
                                                                 ApiConstants.DownloadFolder,
                                                                 $"{Guid.NewGuid()}.pdf");
                }else if (ext == ".jpg")
                {
                    downloader.DownloadFile(((Models.Message)tapped.BindingContext).UrlFile,
                                                                 ApiConstants.DownloadFolder,
                                                                 $"{Guid.NewGuid()}.jpg");
                }
                else if (ext == ".jpeg")
                {
                    downloader.DownloadFile(((Models.Message)tapped.BindingContext).UrlFile,
                                                                 ApiConstants.DownloadFolder,
                                                                 $"{Guid.NewGuid()}.jpeg");
                }
                else if ( ext == ".png")
                {
                    downloader.DownloadFile(((Models.Message)tapped.BindingContext).UrlFile,
                                                                 ApiConstants.DownloadFolder,
                                                                 $"{Guid.NewGuid()}.png");
                }
                else
                {
                    // No download was requested, so no completion event will come to hide the
                    // indicator. It is hidden here.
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
                var tappedImage = (FFImageLoading.Forms.CachedImage)sender;

                
                // This makes the same layout assumption as the document handler: index 1 of the
                // parent must be the progress StackLayout.
                downloading =(StackLayout)((StackLayout)tappedImage.Parent).Children[1];

                downloading.IsVisible = true;

                // The image source must be a UriImageSource. Any other kind of source throws here,
                // and no download starts.
                UriImageSource imageSource = (UriImageSource)tappedImage.Source;

                // The file is always saved with a .jpg name, whatever format the image has.
                downloader.DownloadFile(imageSource.Uri.AbsoluteUri,
                                                                 ApiConstants.DownloadFolder,
                                                                 $"{Guid.NewGuid()}.jpg");
            }
            catch (Exception)
            {
            }

        }

        private void OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // The indicator is hidden before either outcome is reported.
            downloading.IsVisible = false;
            
            if (e.FileSaved)
            {
                // Both outcomes use notification id 100. On success, the text is the resource
                // string followed by a space and the saved file name.
                var notification = new NotificationRequest
                {
                    NotificationId = 100,
                    Title = AppResources.download,
                    Description = AppResources.downloadSucesful +" "+ e.FileName,
                };

                NotificationCenter.Current.Show(notification);
            }
            else
            {
                // The failure notification includes no file name.
                var notification = new NotificationRequest
                {
                    NotificationId = 100,
                    Title = AppResources.download,
                    Description = AppResources.downloadError,
                };

                NotificationCenter.Current.Show(notification);
            }
        }


    }
}
