// Part of the Plugin.FilePicker stand-in: picking a file asks the Phone's user for its path (the Phone answers
// DisplayPromptAsync); an empty answer, a cancel or a missing file means nothing was picked.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;

namespace Plugin.FilePicker
{
    class FilePickerImplementation : IFilePicker
    {
        public async Task<FileData> PickFile()
        {
            var path = await Application.Current.MainPage.DisplayPromptAsync("Pick file", "Path of the file");
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path.Trim()))
                return null;
            return new FileData(Path.GetFullPath(path.Trim()));
        }
    }
}
