namespace zenvevan.Models.Constants
{
    /// <summary>
    /// Addresses, keys, file names and formats the app shares. The addresses and connection
    /// strings are settable, so the phone and the tests can point them at another local host.
    /// </summary>
    public static class ApiConstants
    {
        #region Addresses
        /// <summary>
        /// REST API base; relative paths are appended to it, so it ends with "/".
        /// </summary>
        public static string urlBase = "http://127.0.0.1:5080/";

        /// <summary>
        /// Host of the SignalR functions (negotiate, groups, sendMessage), without a trailing "/".
        /// </summary>
        public static string HostName = "http://127.0.0.1:5080";

        public static string NotificationHubs = "Endpoint=http://127.0.0.1:5080/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=local";

        public static string NotificationHubName = "zenvevan";

        public static string BlobStorage = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:10000/devstoreaccount1;";

        public static string BlobContainer = "chat";
        #endregion

        #region Keys and names
        /// <summary>
        /// SignalR hub method that delivers a group's chat messages.
        /// </summary>
        public const string GroupMessageName = "newMessage";

        /// <summary>
        /// Prefix of a user's push tag and registration, followed by the user id.
        /// </summary>
        public const string UserTagPrefix = "userId-";

        /// <summary>
        /// SecureStorage key of the password saved at login for the silent re-login.
        /// </summary>
        public const string User_Password = "user_password";

        public const string LanguajeEs = "es";
        public const string LanguajeEn = "en";
        public const string CultureEs = "es-MX";
        public const string CultureEn = "en-US";

        /// <summary>
        /// Folder, under the phone's downloads, that downloaded files are saved in.
        /// </summary>
        public const string DownloadFolder = "zenvevan";

        public const string PdfExt = ".pdf";
        #endregion

        #region Images
        public const string NoPic = "no_pic.png";
        public const string NoIcon = "no_icon.png";
        public const string IconProfile = "profile.png";
        public const string IconGallery = "gallery.png";
        public const string IconHome = "home.png";
        public const string IconPlan = "plan.png";
        public const string IconNotification = "notification.png";
        public const string IconProfileMenu = "profile_menu.png";
        #endregion

        #region Formats
        public const string ShortDateString = "yyyy-MM-dd";
        public const string ShortHoursFormat = "hh:mm tt";
        public const string LongDateFormat = "dd MMMM yyyy";
        #endregion

        #region Map
        /// <summary>
        /// Where a task without coordinates is shown on the map.
        /// </summary>
        public const double DefaultLatitude = 19.432608;
        public const double DefaultLongitude = -99.133209;
        #endregion

        #region Dashboard charts
        public const float LineSize = 20f;

        // The same colours as App.xaml's p_* resources, as hex for the chart library.
        public const string p_Yellow = "#FFDB00";
        public const string p_Red = "#EC2326";
        public const string p_Green = "#038C20";
        public const string p_Gray = "#CDD3DB";
        public const string p_Orange = "#FF6400";
        #endregion
    }
}
