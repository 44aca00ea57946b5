// Stands in for Xam.Plugins.Settings' Plugin.Settings.Abstractions.ISettings: the typed key/value
// calls zenvevan.Core.Helpers.Settings makes, nothing more.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, int value);

        bool AddOrUpdateValue(string key, bool value);
    }
}
