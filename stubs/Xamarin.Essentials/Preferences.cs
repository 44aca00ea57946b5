// Stands in for Xamarin.Essentials Preferences: values read from preferences.json in the data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string FileName = "preferences.json";

        public static int Get(string key, int defaultValue)
        {
            var value = JsonFile.Read(FileName, key);
            return value == null ? defaultValue : (int)value;
        }
    }
}
