// Stands in for Plugin.FilePicker.CrossFilePicker: the file picker of this device.
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();
    }
}
