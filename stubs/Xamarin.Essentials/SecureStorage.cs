// Stands in for Xamarin.Essentials SecureStorage: keys and values kept in securestorage.json in the data folder.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string FileName = "securestorage.json";

        public static Task<string> GetAsync(string key) =>
            Task.FromResult((string)JsonFile.Read(FileName, key));

        public static Task SetAsync(string key, string value)
        {
            JsonFile.Write(FileName, key, value);
            return Task.CompletedTask;
        }
    }
}
