/*
 * Drives a password reset screen: the user enters an email that must be non-empty and pass an
 * email rule, and the ResetPassword command kept in the base class's Commands dictionary asks
 * SecurityServices to send a reset. On success the app's main page is replaced with a new login
 * page; otherwise Message gets the offline-mode text. IsNotOffline is re-announced whenever Email
 * or Message changes.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Core.Validations;
using zenvevan.Resources;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace zenvevan.ViewModels
{
    public class EmailViewModel : Base.ViewModelBase
    {
        ValidatableObject<string> email;
        string message;
        public ValidatableObject<string> Email
        {
            get => email;
            set
            {
                if (Equals(email, value))
                {
                    return;
                }

                email = value;
                OnPropertyChanged("IsNotOffline");
                OnPropertyChanged("Email");
                RaisePropertyChanged(() => Email);
            }
        }
        public string Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                message = value;
                OnPropertyChanged("IsNotOffline");
                OnPropertyChanged("Message");
                RaisePropertyChanged(() => Message);
            }
        }
        public bool IsNotOffline
        {
            get
            {
                // The result is false whenever Message holds anything but the empty string. Before
                // ResetPassword first runs, Message is null, which also counts here; the empty
                // string set at the start of ResetPassword turns the result true again.
                if (Message != string.Empty && Email.Errors.Count >= 0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public Command ValidateUserNameCommand => new Command(() => email.Validate());
        readonly SecurityServices securityServices = new SecurityServices();
        public EmailViewModel()
        {
            email = new ValidatableObject<string>();
            AddValidation();
            Commands.Add("ResetPassword", new Command(ResetPassword));
        }
        /// <summary>
        /// Exceptions thrown by the service call are not caught in this method. If validation
        /// fails, nothing else happens and the errors stay on Email.
        /// </summary>
        async void ResetPassword()
        {
            Message = "";
            if (securityServices.RequestCurrentNetworkState())
            {
                if (ValidateLoginForm())
                {
                    if (await securityServices.PasswordResetAsync(Email.Value))
                    {
                        Application.Current.MainPage = new LoginPage(null);
                    }
                    else
                    {
                        // A failed reset shows the same offline-mode text as a missing network.
                        IsBusy = false;
                        Message = StringExtensions.OfflineModeMessage();
                    }
                }
            }
            else
            {
                IsBusy = false;
                Message = StringExtensions.OfflineModeMessage();
            }
        }
        bool ValidateLoginForm()
        {
            return email.Validate();
        }
        void AddValidation() 
        {
            Resources.AppResources.Culture = Settings.CultureInfo;
            email.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = AppResources.RequireEmail
            });
            email.Validations.Add(new EmailRule<string>
            {
                 ValidationMessage = AppResources.MessageLoginUsernameError
            });
        }
    }
}
