using zenvevan.Core.Helpers;
using zenvevan.Resources;

namespace zenvevan.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Set by StringToEmptyNonWhiteSpaceOrDefault: true when the last text it cleaned was not
        /// blank, so it can be sent. Callers reset it after sending.
        /// </summary>
        public static bool IsEmptyOrDefault { get; set; }

        /// <summary>
        /// The offline-mode text in the user's language.
        /// </summary>
        public static string OfflineModeMessage()
        {
            AppResources.Culture = Settings.CultureInfo;
            return AppResources.offlineMode;
        }

        /// <summary>
        /// The trimmed text, or an empty string for blank text; records which in IsEmptyOrDefault.
        /// </summary>
        public static string StringToEmptyNonWhiteSpaceOrDefault(this string text)
        {
            IsEmptyOrDefault = !string.IsNullOrWhiteSpace(text);
            return IsEmptyOrDefault ? text.Trim() : string.Empty;
        }

        /// <summary>
        /// A server error body made fit to show: the quotes of a JSON string are taken off and
        /// its escaped quotes restored.
        /// </summary>
        public static string CleanUpApiMessage(this string message)
        {
            return message.Trim().Trim('"').Replace("\\\"", "\"");
        }
    }
}
