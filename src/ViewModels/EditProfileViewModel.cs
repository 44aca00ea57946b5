/*
 * Backs a profile editing screen: the user's name, surname, phone, role, company, position and
 * photo are held as validatable values a view binds to, and UpdateProfileCommand sends edits
 * through SecurityServices. The constructor creates every wrapper and attaches required-field
 * rules to name and surname before the command is built, so a run of the command validates with
 * those rules in place. UpdateProfile checks the network, validates the two names, builds a
 * request, clears the pending photo state, and on success reloads the menu page's profile for
 * admin and user roles. Results and errors reach the view only as Message text and the loading
 * indicator flag.
 */
using System;
using System.Threading.Tasks;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Core.Validations;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.Views;
using zenvevan.Views.UserProfile;
using Plugin.Settings;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class EditProfileViewModel : Base.ViewModelBase
    {
        ValidatableObject<string> name;
        ValidatableObject<string> surname;
        ValidatableObject<string> phone;
        /// <summary>
        /// Set by the view when the user adds or removes a picture; UpdateProfile reads it to
        /// decide whether the request touches the photo, then resets it to false.
        /// </summary>
        bool updateProfilePhoto = default(bool);
        bool hasImage = default(bool);
        ValidatableObject<string> profilePhoto;
        /// <summary>
        /// Holds the picked image as base64 text; UpdateProfile empties it before the service call,
        /// so an image never carries over to a second update.
        /// </summary>
        ValidatableObject<string> profilePhotoBase64;
        ValidatableObject<int> roleId;
        ValidatableObject<string> role;
        ValidatableObject<string> company;
        ValidatableObject<string> position;
        string message;
        string addRemoveUserPicText;
        bool profileUpdatedLabelVisible;
        bool loadingIndicatorVisible;

        public ValidatableObject<string> Name
        {
            get => name;
            set
            {
                // Assigning the wrapper already held does nothing; otherwise change notice goes
                // out through both the string-named and the expression-based helpers of the base
                // class, the pattern most setters here follow.
                if (Equals(name, value))
                {
                    return;
                }

                name = value;
                OnPropertyChanged("Name");
                RaisePropertyChanged(() => Name);
            }
        }

        public ValidatableObject<string> Surname
        {
            get => surname;
            set
            {
                if (Equals(surname, value))
                {
                    return;
                }

                surname = value;
                OnPropertyChanged("Surname");
                RaisePropertyChanged(() => Surname);
            }
        }

        public ValidatableObject<string> Phone
        {
            get => phone;
            set
            {
                if (Equals(phone, value))
                {
                    return;
                }

                phone = value;
                OnPropertyChanged("Phone");
                RaisePropertyChanged(() => Phone);
            }
        }

        /// <summary>
        /// This variable is used to delete or add an image to the profile.
        /// </summary>
        public bool UpdateProfilePhoto
        {
            get => updateProfilePhoto;
            set
            {
                if (updateProfilePhoto == value)
                {
                    return;
                }

                updateProfilePhoto = value;
                OnPropertyChanged("UpdateProfilePhoto");
            }
        }

        public bool HasImage
        {
            get => hasImage;
            set
            {
                if (hasImage == value)
                {
                    return;
                }

                hasImage = value;
                OnPropertyChanged("HasImage");
            }
        }

        public ValidatableObject<string> ProfilePhoto
        {
            get => profilePhoto;
            set
            {
                if (Equals(profilePhoto, value))
                {
                    return;
                }

                profilePhoto = value;
                OnPropertyChanged("ProfilePhoto");
                RaisePropertyChanged(() => ProfilePhoto);
            }
        }

        public ValidatableObject<string> ProfilePhotoBase64
        {
            get => profilePhotoBase64;
            set
            {
                if (Equals(profilePhotoBase64, value))
                {
                    return;
                }

                profilePhotoBase64 = value;
                RaisePropertyChanged(() => ProfilePhotoBase64);
                OnPropertyChanged("ProfilePhotoBase64");
            }
        }

        public ValidatableObject<int> RoleId
        {
            get => roleId;
            set
            {
                if (Equals(roleId, value))
                {
                    return;
                }

                // The culture is set first so the AppResources role labels read below come out in
                // the language stored in Settings.
                Resources.AppResources.Culture = Settings.CultureInfo;
                roleId = value;
                OnPropertyChanged("RoleId");
                // Maps the role number to a label: 1 admin, 2 global admin, 3 user, 4 supervisor,
                // and any other number, such as the 0 of a fresh ValidatableObject<int>, falls to
                // the user label. The label is written into the existing Role wrapper, so Role
                // must already exist. This runs only when a new wrapper is assigned, not when
                // RoleId.Value changes inside the current one.
                switch (roleId.Value)
                {
                    case 1:
                        Role.Value = AppResources.roleAdmin;
                        break;

                    case 2:
                        Role.Value = AppResources.roleGloblalAdmin;
                        break;

                    case 3:
                        Role.Value = AppResources.roleUser;
                        break;

                    case 4:
                        Role.Value = AppResources.roleSupervisor;
                        break;
                    default:
                        Role.Value = AppResources.roleUser;
                        break;
                }
                RaisePropertyChanged(() => RoleId);
            }
        }

        public ValidatableObject<string> Role
        {
            get => role;
            set
            {
                if (Equals(role, value))
                {
                    return;
                }

                role = value;
                OnPropertyChanged("Role");
                RaisePropertyChanged(() => Role);
            }
        }

        public ValidatableObject<string> Company
        {
            get => company;
            set
            {
                if (Equals(company, value))
                {
                    return;
                }

                company = value;
                OnPropertyChanged("Company");
                RaisePropertyChanged(() => Company);
            }
        }

        public ValidatableObject<string> Position
        {
            get => position;
            set
            {
                if (Equals(position, value))
                {
                    return;
                }

                position = value;
                OnPropertyChanged("Position");
                RaisePropertyChanged(() => Position);
            }
        }

        public string Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                {
                    return;
                }

                message = value;
                OnPropertyChanged("Message");
                RaisePropertyChanged(() => Message);
            }
        }

        public string AddRemoveUserPicText
        {
            get => addRemoveUserPicText;
            set
            {
                if (string.Equals(addRemoveUserPicText, value, StringComparison.Ordinal))
                {
                    return;
                }

                addRemoveUserPicText = value;
                OnPropertyChanged("AddRemoveUserPicText");
                RaisePropertyChanged(() => AddRemoveUserPicText);
            }
        }

        public Command UpdateProfileCommand { get; }

        public bool ProfileUpdatedLabelVisible
        {
            get => profileUpdatedLabelVisible;
            set
            {
                if (profileUpdatedLabelVisible == value)
                {
                    return;
                }

                profileUpdatedLabelVisible = value;
                OnPropertyChanged("ProfileUpdatedLabelVisible");
                RaisePropertyChanged(() => ProfileUpdatedLabelVisible);
            }
        }

        public bool LoadingIndicatorVisible
        {
            get => loadingIndicatorVisible;
            set
            {
                if (loadingIndicatorVisible == value)
                {
                    return;
                }

                loadingIndicatorVisible = value;
                OnPropertyChanged("LoadingIndicatorVisible");
                RaisePropertyChanged(() => LoadingIndicatorVisible);
            }
        }

        /// <summary>
        /// A single instance serves both the network check and the profile update call.
        /// </summary>
        readonly SecurityServices securityServices = new SecurityServices();

        public EditProfileViewModel()
        {
            name = new ValidatableObject<string>();
            surname = new ValidatableObject<string>();
            profilePhoto = new ValidatableObject<string>();
            roleId = new ValidatableObject<int>();
            role = new ValidatableObject<string>();
            company = new ValidatableObject<string>();
            position = new ValidatableObject<string>();
            profilePhotoBase64 = new ValidatableObject<string>();
            phone = new ValidatableObject<string>();
            AddValidations();
            UpdateProfileCommand = new Command(async () => await UpdateProfile());
        }

        async Task UpdateProfile()
        {
            try
            {
                // Clearing the message first keeps the result of an earlier attempt from lingering
                // while this one runs.
                Message = string.Empty;
                if (securityServices.RequestCurrentNetworkState())
                {
                    LoadingIndicatorVisible = true;
                    // Only name and surname are validated and sent; phone, company and position
                    // are not part of the request built here.
                    if (ValidateProfileForm())
                    {
                        var editProfileRequestModel = new EditProfileRequestModel
                        {
                            Name = Name.Value,
                            Surname = Surname.Value,
                        };
                        // The photo field is touched only when the flag is set. A set flag with
                        // empty base64 text sends UpdateProfilePhoto as true with no image, which
                        // matches the remove case described on the property.
                        if (UpdateProfilePhoto)
                        {
                            editProfileRequestModel.UpdateProfilePhoto = true;
                            if (!string.IsNullOrEmpty(ProfilePhotoBase64.Value))
                            {
                                editProfileRequestModel.ProfilePhoto = ProfilePhotoBase64.Value;
                            }
                        }
                        // The pending photo state is reset before the result is known, so even a
                        // failed update drops the chosen image and the user has to pick it again.
                        UpdateProfilePhoto = false;
                        ProfilePhotoBase64.Value = string.Empty;
                        if (await securityServices.UpdateProfileAsync(editProfileRequestModel))
                        {
                            Message = AppResources.MessageUpdateProfileOk;
                            // The main page must be a MasterDetailPage whose Master is the menu
                            // page matching the role; if either cast fails, the exception lands in
                            // the catch below and the generic error message is shown.
                            var masterPage = (MasterDetailPage)Application.Current.MainPage;

                            // Only the Admin and User roles refresh their menu's profile; any
                            // other role gets the success message without a menu reload.
                            if (RoleId.Value == (int)Models.Constants.Roles.Admin)
                            {
                                ((MenuPage) masterPage.Master).LoadProfile();
                            }
                            else if (RoleId.Value == (int)Models.Constants.Roles.User)
                            {
                                ((UserMenuPage) masterPage.Master).LoadProfile();
                            }
                        }
                        else if (Settings.HasErrorService)
                        {
                            // The error text was left in Settings by the service layer; the flag
                            // and the text are cleared after reading so a later attempt does not
                            // show the same error again.
                            Message = Settings.MessageErrorservice.CleanUpApiMessage();
                            Settings.HasErrorService = false;
                            Settings.MessageErrorservice = string.Empty;
                        }
                        else
                        {
                            Message = AppResources.MessageGenericError;
                        }
                    }
                    else
                    {
                        // Validation failed, so nothing was sent.
                        Message = AppResources.MessageUpdateProfileWarning;
                    }
                    // Reached on both validation outcomes, so the indicator is hidden whether or
                    // not a request went out.
                    LoadingIndicatorVisible = false;
                }
                else
                {
                    Message = AppResources.offlineMode;
                    LoadingIndicatorVisible = false;
                }
            }
            catch
            {
                // Any exception is swallowed here. The loading indicator is hidden and a generic
                // error message is shown.
                Message = AppResources.MessageGenericError;
                LoadingIndicatorVisible = false;
            }
        }

        bool ValidateProfileForm()
        {
            // Both Validate calls run before the results are combined, so both fields show their
            // errors at once; a single && expression would skip the surname check whenever the
            // name fails.
            var isValidName = Name.Validate();
            var isValidSurname = Surname.Validate();
            // Raising IsValid lets bound error visuals refresh after the validation run.
            RaisePropertyChanged(() => Name.IsValid);
            RaisePropertyChanged(() => Surname.IsValid);

            return isValidName && isValidSurname;
        }

        void AddValidations()
        {
            // Validation messages are read from AppResources once, at construction, in the culture
            // stored in Settings; a later change of culture does not update them.
            Resources.AppResources.Culture = Settings.CultureInfo;
            name.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = AppResources.RequiredField
            });
            surname.Validations.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = AppResources.RequiredField
            });
        }
    }
}
