/*
 * Contract pairing a file download call with an OnFileDownloaded event that carries
 * DownloadEventArgs.
 */
using System;
namespace zenvevan.Core
{
    public interface IDownloader
    {
        void DownloadFile(string url, string folder, string fileName);
        event EventHandler<DownloadEventArgs> OnFileDownloaded;
        string FileName { get; set; }
    }
}
