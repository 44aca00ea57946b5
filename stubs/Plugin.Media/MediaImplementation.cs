// Part of the Plugin.Media stand-in: picking a photo asks the Phone's user for the path of an image file
// (the Phone answers DisplayPromptAsync); an empty answer, a cancel or a missing file means nothing was picked.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media
{
    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var path = await Application.Current.MainPage.DisplayPromptAsync("Pick photo", "Path of the image file");
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path.Trim()))
                return null;
            return new MediaFile(Path.GetFullPath(path.Trim()));
        }
    }
}
