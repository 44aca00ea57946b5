// Stands in for Plugin.FilePicker.Abstractions.FileData: a picked file on disk.
using System;
using System.IO;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData : IDisposable
    {
        readonly string filePath;
        bool isDisposed;

        public FileData(string filePath)
        {
            this.filePath = filePath;
        }

        public string FileName => Path.GetFileName(filePath);

        public Stream GetStream()
        {
            if (isDisposed)
                throw new ObjectDisposedException(nameof(FileData));
            return File.OpenRead(filePath);
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
