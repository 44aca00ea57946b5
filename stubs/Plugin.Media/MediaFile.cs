// Stands in for Plugin.Media.Abstractions.MediaFile: a picked image file on disk.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        // Nothing is held open: each GetStream opens its own stream.
        public void Dispose()
        {
        }
    }
}
