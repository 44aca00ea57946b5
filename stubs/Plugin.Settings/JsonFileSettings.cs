// Stands in for the platform store behind Xam.Plugins.Settings: every value lives in one JSON
// object in a file, read once and written again on each change.
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    internal class JsonFileSettings : ISettings
    {
        internal readonly string Path;
        private readonly JObject values;

        public JsonFileSettings(string path)
        {
            Path = path;
            values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);

        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        public bool AddOrUpdateValue(string key, int value) => Set(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Set(key, value);

        private T Get<T>(string key, T defaultValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var token) ? token.ToObject<T>() : defaultValue;
            }
        }

        private bool Set(string key, object value)
        {
            lock (values)
            {
                values[key] = new JValue(value);
                File.WriteAllText(Path, values.ToString());
            }
            return true;
        }
    }
}
