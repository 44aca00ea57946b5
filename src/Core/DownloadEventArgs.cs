/*
 * Tells the handlers of a download event whether the file was saved and, optionally, under which
 * name.
 */
using System;
namespace zenvevan.Core
{
    public class DownloadEventArgs : EventArgs
    {
        public bool FileSaved { get; set; }
        public string FileName { get; set; }

        public DownloadEventArgs(bool fileSaved, string fileName = null)
        {
            FileSaved = fileSaved;
            FileName = fileName;
        }
    }
}
