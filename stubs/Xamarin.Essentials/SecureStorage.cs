// Stands in for Xamarin.Essentials SecureStorage: keys and values kept in securestorage.json in the data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                var path = FilePath;
                return Task.FromResult(File.Exists(path) ? (string)JObject.Parse(File.ReadAllText(path))[key] : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var path = FilePath;
                var json = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                json[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The values are written as unencrypted JSON text, while Xamarin.Essentials
                // encrypts them with the platform keychain or keystore.
                File.WriteAllText(path, json.ToString());
            }
            return Task.CompletedTask;
        }
    }
}
