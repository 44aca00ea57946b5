/*
 * Shows a task's images as 90-pixel thumbnails in a wrap layout, opens a tapped one in a viewer
 * popup, and downloads it through the platform downloader. DoInitialize runs LoadImages, and every
 * thumbnail shares one tap recognizer whose handler stores the image URL in urlDownload.
 * Download_Clicked checks the network and starts the download. OnFileDownloaded, subscribed in the
 * constructor, reports the result with a local notification and a message popup. CloseError resets
 * that popup and the shared service-error settings.
 */
using FFImageLoading.Forms;
using Plugin.LocalNotification;
using zenvevan.Core;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.Layout;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NotificationCenter = Plugin.LocalNotification.NotificationCenter;

namespace zenvevan.Views.Tasks
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImagesPage : BaseContentPage
	{
		private string _urlDownload;
		private string urlDownload
		{
			get
			{
				return _urlDownload;
			}
			set
			{
				// Ordinal comparison skips the change notification when the same URL is set again.
				if (string.Equals(_urlDownload, value, StringComparison.Ordinal)) return;
				_urlDownload = value;
				OnPropertyChanged("urlDownload");
			}
		}
		IDownloader downloader = DependencyService.Get<IDownloader>();
		public ImagesPage()
		{
			InitializeComponent();
			// The downloader reports its result through this event rather than through
			// DownloadFile, so the outcome arrives in OnFileDownloaded.
			downloader.OnFileDownloaded += OnFileDownloaded;
			Title = AppResources.lblGalery;
			ForceRefreshOnAppearing = true;
		}

		protected override async Task DoInitialize()
		{
			await LoadImages();
		}
		void ViewImage_Tapped(object sender, EventArgs e)
		{
			try
			{
				imvViewer.Source = ((CachedImage)sender).Source;
				// The cast relies on thumbnails built from URL strings, which yield a
				// UriImageSource. Any exception is swallowed, and the viewer popup then stays
				// hidden.
				urlDownload = ((UriImageSource)imvViewer.Source).Uri.AbsoluteUri;

				popupLoadingView.IsVisible = true;
			}
			catch (Exception)
			{
			}
		}

		private async Task LoadImages()
		{
			activityIndicator.IsRunning = true;
			TaskServices taskServices = new TaskServices();
			List<DocumentViewModel> listDocs = new List<DocumentViewModel>();
			listDocs = await taskServices.GetImagesByIdTask(Settings.IdTaskForDocs, Settings.IsActiveTask);
			// One recognizer instance is shared by all thumbnails, and the handler tells them
			// apart through sender.
			TapGestureRecognizer imageGesture = new TapGestureRecognizer();
			imageGesture.Tapped += ViewImage_Tapped;
			// Clearing first keeps repeated loads from stacking duplicate thumbnails.
			wrapLayout.Children.Clear();
			foreach (DocumentViewModel doc in listDocs)
			{
				CachedImage image = new CachedImage
				{
					WidthRequest = 90,
					HeightRequest = 90,
					LoadingPlaceholder = "gallery_30.png",
					Source = doc.Url,
				};
				image.GestureRecognizers.Add(imageGesture);
				wrapLayout.Children.Add(image);
			}
			activityIndicator.IsRunning = false;
		}

		void CloseViewImage_Tapped(object sender, EventArgs e)
		{
			imvViewer.Source = null;
			popupLoadingView.IsVisible = false;
		}

		void Download_Clicked(object sender, EventArgs e)
		{
			SecurityServices securityServices = new SecurityServices();
			popupLoadingView.IsVisible = false;
			activityIndicator.IsRunning = true;
			bool hasConnection = securityServices.RequestCurrentNetworkState();
			if (hasConnection)
			{
				try
				{
					// Takes the file extension from the URL, so ".../photo.jpg" gives ".jpg"
					// and the saved name becomes a new GUID plus ".jpg".
					string format = System.IO.Path.GetExtension(urlDownload);
					// The catch covers only failures thrown while starting the download.
					// Completion or failure is handled later in OnFileDownloaded.
					downloader.DownloadFile(urlDownload, ApiConstants.DownloadFolder, Guid.NewGuid().ToString() + format);
				}
				catch
				{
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

		private void OnFileDownloaded(object sender, DownloadEventArgs e)
		{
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
				// The same popup used for errors also shows the success message.
				lblErrorMessage.Text = AppResources.MessageDownloadOk;
			}
			else
			{
				// A service error message stored in Settings takes precedence over the generic
				// text.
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

		/// <summary>
		/// Closes the popup on the sibling DocsPage at tab index 1 of the parent TabbedPage as well
		/// as on this page, so both pages are reset together.
		/// </summary>
		void OnErrorClose_Clicked(object sender, EventArgs e)
		{
			((DocsPage)((TabbedPage)Parent).Children[1]).CloseError();
			CloseError();
		}

		public void CloseError()
		{
			PopupDownloadImageError.IsVisible = false;
			// Clearing the shared flags means a later failed download falls back to the generic
			// message unless a new service error is recorded.
			Settings.HasErrorService = false;
			Settings.MessageErrorservice = string.Empty;
			AppResources.Culture = Settings.CultureInfo;
			// Resetting the label gives the next popup a known default text.
			lblErrorMessage.Text = AppResources.MessageGenericError;
		}
	}
}
