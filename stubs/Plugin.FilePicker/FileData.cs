// Stands in for Plugin.FilePicker.Abstractions.FileData: a picked file on disk.
using System;
using System.IO;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData : IDisposable
    {
        readonly string filePath;

        public FileData(string filePath)
        {
            this.filePath = filePath;
        }

        public string FileName => Path.GetFileName(filePath);

        public Stream GetStream() => File.OpenRead(filePath);

        // Nothing is held open: each GetStream opens its own stream.
        public void Dispose()
        {
        }
    }
}
