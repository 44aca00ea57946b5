/*
 * Drives the sign-in form. It validates the email and password fields, calls the security service,
 * stores the credentials on success and then swaps the app's main page based on account state and
 * role. The constructor creates both validatable fields and attaches their rules before
 * LoginCommand can run Login. On a failed login it shows either a service error text kept in
 * Settings or a generic login error.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Core.Validations;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private ValidatableObject<string> email;
        public ValidatableObject<string> password;
        private string message;
        private Command loginCommand;
        private string action;

        public ValidatableObject<string> Email
        {
            get { return email; }
            set
            {
                if (Equals(email, value)) return;
                email = value;
                OnPropertyChanged(nameof(Email));
                RaisePropertyChanged(() => Email);
            }
        }

        public ValidatableObject<string> Password
        {
            get { return password; }
            set
            {
                if (Equals(password, value)) return;
                password = value;
                OnPropertyChanged(nameof(Password));
                RaisePropertyChanged(() => Password);
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (string.Equals(message, value)) return;
                message = value;
                OnPropertyChanged(nameof(Message));
                RaisePropertyChanged(() => Message);
            }
        }

        public Command LoginCommand
        {
            get { return loginCommand; }
            private set
            {
                if (Equals(loginCommand, value)) return;
                loginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        /// <summary>
        /// A new Command is built on each read; it validates the password field alone.
        /// </summary>
        public Command ValidatePasswordCommand => new Command(() => password.Validate());

        public string Action
        {
            get { return action; }
            set
            {
                if (string.Equals(action, value)) return;
                action = value;
                OnPropertyChanged(nameof(Action));
            }
        }

        /// <summary>
        /// One service instance serves every login attempt made through this view model.
        /// </summary>
        private SecurityServices securityServices = new SecurityServices();
        public LoginViewModel()
        {
            email = new ValidatableObject<string>();
            password = new ValidatableObject<string>();
            AddValidation();
            LoginCommand = new Command(async () => await Login());
           
        }

        private async System.Threading.Tasks.Task Login()
        {
            if (ValidateLoginForm())
            {
                IsBusy = true;
                // The Settings values read below (MustChangePassword, RoleId, HasErrorService) are
                // read only after this call returns.
                if (await securityServices.LoginAsync(Email.Value, Password.Value))
                {
                    try
                    {
                        IsBusy = false;
                        // Before any page switch, the email is stored in Settings and the password
                        // in SecureStorage under the ApiConstants.User_Password key.
                        Settings.UserEmail = Email.Value;
                        await SecureStorage.SetAsync(ApiConstants.User_Password, Password.Value);

                        // A required password change takes priority over role-based routing.
                        if (Settings.MustChangePassword)
                        {
                            App.Current.MainPage = new NavigationPage(new ChangePasswordPage());
                        }
                        else
                        {
                            // RoleId picks the main page. User and Admin each get their own page
                            // with Action passed on, and any other value returns to a fresh login
                            // page.
                            switch (Settings.RoleId)
                            {
                                case (int)Roles.User:
                                    App.Current.MainPage = new Views.UserProfile.UserMainPage(Action);
                                    break;

                                case (int)Roles.Admin:
                                    App.Current.MainPage = new Views.MainPage(Action);
                                    break;

                                default:
                                    App.Current.MainPage = new NavigationPage(new LoginPage(Action));
                                    break;
                            }
                        }

                    }
                    catch (System.Exception e)
                    {
                        // Failures while storing credentials or building the next page are shown
                        // in Message instead of propagating. IsBusy is already false at this
                        // point.
                        Message = e.Message + " " + e.StackTrace + " " + e.Source;
                    }
                }
                else
                {
                    IsBusy = false;
                    // A service-side error text takes precedence over the generic
                    // wrong-credentials message.
                    if (Settings.HasErrorService)
                    {
                        Message = Settings.MessageErrorservice;
                    }
                    else
                    {
                        Message = AppResources.MessageLoginError;
                    }
                }
            }
        }

        private bool ValidateLoginForm()
        {
            // Every path validates each field at least once, so both can show their messages. If
            // email fails, this test also validates password; if email passes, the return line
            // validates both. The result is true only when both pass.
            if (!email.Validate() && !password.Validate())
                return false;
            return email.Validate() && password.Validate();
        }

        private void AddValidation()
        {
            // The culture is set first so the rule messages below are read in the user's language.
            AppResources.Culture = Settings.CultureInfo;
            email.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequireEmail });
            // Email gets two rules, emptiness and then format, while password only has to be
            // non-empty.
            email.Validations.Add(new EmailRule<string> { ValidationMessage = AppResources.MessageLoginUsernameError });
            password.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequirePassword });
        }

    }
}
