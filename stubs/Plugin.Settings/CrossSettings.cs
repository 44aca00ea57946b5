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
        // Created on first use, so the data folder is read after the phone has set it. The folder is
        // created when missing (GetFolderPath answers "" for a missing folder).
        private static readonly Lazy<ISettings> current = new Lazy<ISettings>(() =>
            new JsonFileSettings(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "settings.json")));

        public static ISettings Current => current.Value;
    }
}
