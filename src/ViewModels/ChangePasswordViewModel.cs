/*
 * Backs a change-password screen with three validatable fields: the current password, the new one
 * and a repeat of it. The constructor creates the fields before attaching a non-empty rule to
 * each. It then registers the ChangePassword command, which checks connectivity, validates the
 * form and calls the security service. On success it swaps the application's main page according
 * to the stored role; on failure or when offline it sets Message instead. Validation also requires
 * the new and repeated values to match exactly.
 */
using Xamarin.Forms;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Validations;
using zenvevan.ViewModels.Base;
using zenvevan.Resources;
using zenvevan.Core.Extensions;
using zenvevan.Core.Interfaces;
using zenvevan.Views;
using zenvevan.Core.Helpers;
using zenvevan.Views.UserProfile;
using System.Linq.Expressions;

namespace zenvevan.ViewModels
{
    public class ChangePasswordViewModel : ViewModelBase
    {
        #region Public Properties
        /// <summary>
        /// The commands and the form check read this field directly, so a value assigned through
        /// the property is what they validate.
        /// </summary>
        public ValidatableObject<string> password;
        public ValidatableObject<string> Password
        {
            get
            {
                return password;
            }
            set
            {
                // Assigning an object that Equals reports as the current one raises no change
                // notification.
                if (Equals(password, value))
                    return;
                password = value;
                OnPropertyChanged(nameof(Password));
                this.RaisePropertyChanged(() => Password);
            }
        }
        public ValidatableObject<string> newPassword;
        public ValidatableObject<string> NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                if (Equals(newPassword, value))
                    return;
                newPassword = value;
                OnPropertyChanged(nameof(NewPassword));
                this.RaisePropertyChanged(() => NewPassword);
            }
        }
        public ValidatableObject<string> repeatNewPassword;
        public ValidatableObject<string> RepeatNewPassword
        {
            get
            {
                return repeatNewPassword;
            }
            set
            {
                if (Equals(repeatNewPassword, value))
                    return;
                repeatNewPassword = value;
                this.RaisePropertyChanged(() => RepeatNewPassword);
                OnPropertyChanged(nameof(RepeatNewPassword));
            }
        }

        /// <summary>
        /// Each property read builds a new Command, and its lambda reads the field when it runs, so
        /// it validates whichever object is current then.
        /// </summary>
        public Command ValidatePasswordCommand => new Command(() => password.Validate());
        public Command ValidateNewPasswordCommand => new Command(() => newPassword.Validate());
        public Command ValidateRepeatNewPasswordCommand => new Command(() => repeatNewPassword.Validate());

        string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                // Ordinal comparison: setting the same text again raises nothing, while a change
                // in letter case counts as new.
                if (string.Equals(message, value, System.StringComparison.Ordinal))
                    return;
                message = value;
                OnPropertyChanged(nameof(Message));
                this.RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// Created with the view model and used for both the network check and the password change
        /// call.
        /// </summary>
        SecurityServices securityServices = new SecurityServices();

        #endregion

        #region Constructor

        public ChangePasswordViewModel()
        {
            password = new ValidatableObject<string>();
            newPassword = new ValidatableObject<string>();
            repeatNewPassword = new ValidatableObject<string>();
            // Must follow the field creation above, since it adds rules to those objects.
            AddValidation();
            // Registered in the base Commands collection under the key ChangePassword, which the
            // view looks up.
            Commands.Add("ChangePassword", new Command(ChangePasswordCommand));
        }
        #endregion

        #region Private
        /// <summary>
        /// Being async void, callers cannot await it; results surface only through IsBusy, Message
        /// and the page swap.
        /// </summary>
        private async void ChangePasswordCommand()
        {
            if (securityServices.RequestCurrentNetworkState())
            {
                // A failed form check returns without a service call; field messages or the
                // mismatch message explain why.
                if (ValidateForm())
                {
                    IsBusy = true;

                    if (await securityServices.ChangePasswordAsync(Password.Value, NewPassword.Value))
                    {
                        IsBusy = false;
                        // A user role opens UserMainPage, an admin role opens MainPage, and any
                        // other role returns to a LoginPage wrapped in a NavigationPage.
                        switch (Settings.RoleId)
                        {
                            case (int)Models.Constants.Roles.User:
                                Application.Current.MainPage = new UserMainPage(null);
                                break;
                            case (int)Models.Constants.Roles.Admin:
                                Application.Current.MainPage = new MainPage(null);
                                break;
                            default:
                                Application.Current.MainPage = new NavigationPage(new LoginPage(null));
                                break;
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        // When the settings flag a service error, the offline text replaces the
                        // generic failure message.
                        if(Settings.HasErrorService)
                        {
                            Message = StringExtensions.OfflineModeMessage();
                        }
                        else
                        {
                            Message = AppResources.MessageChangePasswordError;
                        }
                    }
                }
            }
            else
            {
                Message = StringExtensions.OfflineModeMessage();
            }
        }

        private bool ValidateForm()
        {
            try
            {
                // Every field rule runs so each field shows its message; the new and repeated
                // values are then compared ordinally.
                bool isValid = Password.Validate() &
                               NewPassword.Validate() &
                               RepeatNewPassword.Validate();
                // Ordinal, so "abc" and "ABC" do not match.
                bool matches = string.Equals(newPassword.Value, repeatNewPassword.Value, System.StringComparison.Ordinal);
                // The mismatch message appears only when every field rule passed; otherwise the
                // per-field messages are left to speak.
                if (isValid && !matches)
                {
                    Message = AppResources.MessageChangePasswordError;
                }
                return isValid && matches;
            }
            catch
            {
                // Any exception during validation counts as an invalid form and leaves Message
                // unchanged.
                return false;
            }
        }

        private void AddValidation()
        {
            // The resource culture is set first so the messages read below come out in the stored
            // culture.
            AppResources.Culture = Settings.CultureInfo;
            // All three fields share the same message and are checked only for being non-empty.
            Password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequirePassword });
            NewPassword.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequirePassword });
            RepeatNewPassword.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequirePassword });
        }

        #endregion
    }
}
