// Stands in for the Android project's DependencyService implementations that the shared code asks
// for: ILocalize (the device culture) and IDownloader (saves a URL into the phone's data folder).
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using zenvevan.Core;
using zenvevan.Core.Interfaces;

namespace Phone
{
    sealed class Localize : ILocalize
    {
        // The device language is the one the process started with (LANG); C/POSIX reads as en-US.
        static readonly CultureInfo device = CultureInfo.CurrentUICulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture;

        public CultureInfo GetCurrentCultureInfo() => device;

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }

    sealed class Downloader : IDownloader
    {
        static readonly HttpClient http = new HttpClient();

        public event EventHandler<DownloadEventArgs> OnFileDownloaded;
        public string FileName { get; set; }

        /// <summary>Saves url as data folder/folder/fileName; OnFileDownloaded comes on the main
        /// thread with the saved path.</summary>
        public async void DownloadFile(string url, string folder, string fileName)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folder ?? "", fileName);
            bool saved;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var response = await http.GetAsync(url).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    using (var file = File.Create(path))
                        await response.Content.CopyToAsync(file).ConfigureAwait(false);
                }
                FileName = path;
                saved = true;
            }
            catch (Exception)
            {
                saved = false;
            }
            Device.BeginInvokeOnMainThread(() => OnFileDownloaded?.Invoke(this, new DownloadEventArgs(saved, saved ? path : null)));
        }
    }
}
