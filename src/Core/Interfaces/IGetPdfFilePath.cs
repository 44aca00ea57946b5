/*
 * Contract that turns a file name into a file path string.
 */
namespace zenvevan.Core.Interfaces
{
    public interface IGetPdfFilePath
    {
        string filePath(string fileName);
    }
}
