/*
 * Static facade over the Plugin.Settings store. Each persisted property reads or writes one key,
 * named after the property, through CrossSettings.Current. A key that has never been written reads
 * as an empty string, false or 0. The in-memory members are plain static auto-properties, which
 * reset to their initial values when the process starts again. Nothing here enforces an order of
 * calls: any page or service may read or write any value at any time.
 */
using System.Globalization;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace zenvevan.Core.Helpers
{
    /// <summary>
    /// The app's session and preference store. The sign-in, the user's ids and role and the
    /// chosen language are kept in the device settings, so they survive a restart; the error
    /// channel between services and pages and the ids handed from page to page live only while
    /// the app runs.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// This is looked up on every access rather than cached, so each property goes through
        /// whatever CrossSettings.Current returns at that moment.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Name of a task's chat group, from the plan id and the task id.
        /// </summary>
        public const string GroupChatTaskFormat = "group-{0}-{1}";

        #region Session, kept while the app runs
        /// <summary>
        /// A service that fails can raise this flag and leave its text in MessageErrorservice, so a
        /// page can check for the error and show it later.
        /// </summary>
        public static bool HasErrorService { get; set; }

        /// <summary>
        /// Starts empty rather than null, so it can be shown or compared before any error is
        /// recorded.
        /// </summary>
        public static string MessageErrorservice { get; set; } = string.Empty;

        public static bool NotAuthorized { get; set; }

        public static string DateChat { get; set; } = string.Empty;

        /// <summary>
        /// Starts as the NoIcon file name, so an image bound to it has a file before a plan type
        /// sets one.
        /// </summary>
        public static string PlanTypeIcon { get; set; } = zenvevan.Models.Constants.ApiConstants.NoIcon;

        public static int IdTaskForChat { get; set; }

        public static int IdTaskForDocs { get; set; }

        public static int IdPlanForDocs { get; set; }

        public static bool IsActiveTask { get; set; }
        #endregion

        #region Language
        public static string DefaultLanguaje
        {
            // The key is the property name taken through nameof. Renaming the property changes the
            // key, and values stored under the old name stop being read. The same holds for every
            // persisted property below.
            get { return AppSettings.GetValueOrDefault(nameof(DefaultLanguaje), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(DefaultLanguaje), value); }
        }

        public static string DefaultCulture
        {
            get { return AppSettings.GetValueOrDefault(nameof(DefaultCulture), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(DefaultCulture), value); }
        }

        /// <summary>
        /// The culture chosen on the login page, or the device's until one is chosen.
        /// </summary>
        public static CultureInfo CultureInfo
        {
            get
            {
                var culture = DefaultCulture;
                // An empty stored culture falls back to the device UI culture. A stored name
                // builds a new CultureInfo on each read; for example, "es-MX" gives Spanish
                // (Mexico) date and number formats. A name the platform does not know throws
                // CultureNotFoundException here.
                return string.IsNullOrEmpty(culture) ? CultureInfo.CurrentUICulture : new CultureInfo(culture);
            }
        }
        #endregion

        #region Sign-in
        public static string UserEmail
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserEmail), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(UserEmail), value); }
        }

        public static string SecurityToken
        {
            get { return AppSettings.GetValueOrDefault(nameof(SecurityToken), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(SecurityToken), value); }
        }

        public static bool MustChangePassword
        {
            get { return AppSettings.GetValueOrDefault(nameof(MustChangePassword), false); }
            set { AppSettings.AddOrUpdateValue(nameof(MustChangePassword), value); }
        }

        public static bool HasLoggedIn
        {
            // Defaults to false, so a fresh install or cleared store reads as not signed in.
            get { return AppSettings.GetValueOrDefault(nameof(HasLoggedIn), false); }
            set { AppSettings.AddOrUpdateValue(nameof(HasLoggedIn), value); }
        }
        #endregion

        #region Profile
        public static int IdUser
        {
            // 0 means that no user has been stored yet. IdClient and RoleId read 0 in the same way
            // until they are written.
            get { return AppSettings.GetValueOrDefault(nameof(IdUser), 0); }
            set { AppSettings.AddOrUpdateValue(nameof(IdUser), value); }
        }

        public static int IdClient
        {
            get { return AppSettings.GetValueOrDefault(nameof(IdClient), 0); }
            set { AppSettings.AddOrUpdateValue(nameof(IdClient), value); }
        }

        public static int RoleId
        {
            get { return AppSettings.GetValueOrDefault(nameof(RoleId), 0); }
            set { AppSettings.AddOrUpdateValue(nameof(RoleId), value); }
        }

        public static string IdUserChatTask
        {
            // Kept as a string rather than an int like IdUser, and reads empty until it is
            // written.
            get { return AppSettings.GetValueOrDefault(nameof(IdUserChatTask), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(IdUserChatTask), value); }
        }

        public static string UserName
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserName), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(UserName), value); }
        }

        public static string Name
        {
            get { return AppSettings.GetValueOrDefault(nameof(Name), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(Name), value); }
        }

        public static string Surname
        {
            get { return AppSettings.GetValueOrDefault(nameof(Surname), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(Surname), value); }
        }

        /// <summary>
        /// Nothing in the app writes the phone number, so this reads what the store holds.
        /// </summary>
        public static string Phone
        {
            get { return AppSettings.GetValueOrDefault(nameof(Phone), string.Empty); }
        }

        public static string Company
        {
            get { return AppSettings.GetValueOrDefault(nameof(Company), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(Company), value); }
        }

        public static string Position
        {
            get { return AppSettings.GetValueOrDefault(nameof(Position), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(Position), value); }
        }

        public static string ProfileImage
        {
            get { return AppSettings.GetValueOrDefault(nameof(ProfileImage), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(ProfileImage), value); }
        }

        public static bool HasProfileImage
        {
            // This flag is stored separately from ProfileImage, so callers must keep the two in
            // step themselves.
            get { return AppSettings.GetValueOrDefault(nameof(HasProfileImage), false); }
            set { AppSettings.AddOrUpdateValue(nameof(HasProfileImage), value); }
        }
        #endregion

        #region Push notifications
        /// <summary>
        /// The device's Notification Hubs registration; the platform head sets it.
        /// </summary>
        public static string NotificationHubId
        {
            get { return AppSettings.GetValueOrDefault(nameof(NotificationHubId), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(NotificationHubId), value); }
        }

        /// <summary>
        /// The device's registration tag; the platform head sets it.
        /// </summary>
        public static string RegistrationTag
        {
            get { return AppSettings.GetValueOrDefault(nameof(RegistrationTag), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(RegistrationTag), value); }
        }
        #endregion
    }
}
