// Part of the Xamarin.Essentials stand-in: the JSON files in the data folder that SecureStorage and Preferences persist to.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    static class JsonFile
    {
        static readonly object gate = new object();

        static string PathOf(string name) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name);

        public static JToken Read(string name, string key)
        {
            lock (gate)
            {
                var path = PathOf(name);
                if (!File.Exists(path))
                    return null;
                return JObject.Parse(File.ReadAllText(path))[key];
            }
        }

        public static void Write(string name, string key, JToken value)
        {
            lock (gate)
            {
                var path = PathOf(name);
                var json = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                json[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json.ToString());
            }
        }
    }
}
