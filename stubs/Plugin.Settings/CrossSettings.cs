// Stands in for Xam.Plugins.Settings' Plugin.Settings.CrossSettings: the settings of the device are
// kept in settings.json in the phone's data folder (Environment.SpecialFolder.Personal), so a
// second start finds what the first one saved.
using System;
using System.IO;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        // Made again when the data folder changes (a test process starts several phones one after
        // another). The folder is created when missing (GetFolderPath answers "" for a missing folder).
        private static JsonFileSettings current;

        public static ISettings Current
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "settings.json");
                if (current?.Path != path)
                    current = new JsonFileSettings(path);
                return current;
            }
        }
    }
}
