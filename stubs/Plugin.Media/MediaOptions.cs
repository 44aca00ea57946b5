// Stands in for the Plugin.Media.Abstractions options: PickMediaOptions, StoreCameraMediaOptions and PhotoSize.
namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public bool SaveToAlbum { get; set; }
    }
}
