// Stands in for Plugin.FilePicker.Abstractions.IFilePicker: what the app asks of the file picker.
using System.Threading.Tasks;

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}
