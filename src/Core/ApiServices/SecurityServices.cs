/*
 * Handles the user session against the REST API: sign-in, sign-out, password reset and change, and
 * reading or updating the profile. When a response carries a user-token JSON, the code saves it to
 * the local database and passes it to LoadProfile. LoadProfile copies its fields into the shared
 * Settings and then calls GetProfileAsync to fill in company, position and photo. Failures come
 * back as false rather than exceptions, and some paths set Settings.HasErrorService and
 * MessageErrorservice for the caller to show. Login adds the user's tag on the notification hub,
 * logout removes it, and IsNotifyRegister checks whether a registration exists for it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using zenvevan.Core.ApiServices.Base;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Models.Security;
using zenvevan.Models.Users;
using zenvevan.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zenvevan.Core.ApiServices
{
    public class SecurityServices : ApiBase
    {
        public SecurityServices() : base(ApiConstants.urlBase)
        {
        }

        /// <summary>
        /// Returns true only on HTTP 200. Any exception, and any status other than 200, gives
        /// false.
        /// </summary>
        internal async Task<bool> LoginAsync(string email, string password)
        {
            var loginModel = new LoginModel { Email = email, Password = password };
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var response = await Client.PostAsync(GetUrlApi("login"), GetContent(loginModel));                
                    var jsonUserToken = await response.Content.ReadAsStringAsync();
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            var userToken = JsonConvert.DeserializeObject<UserToken>(jsonUserToken);
                            // LoadProfile puts the new token into Settings.SecurityToken before
                            // the iOS branch below calls SetToken.
                            await LoadProfile(userToken);

                            await App.Database.SaveJsonTokenUserAsync(jsonUserToken, userToken.User.Id);

                            if (Device.RuntimePlatform == "iOS")
                            {
                                SetToken();
                                var iOsRegistrationIdResponse = await Client.GetAsync(GetUrlApi($"registration/{Settings.RegistrationTag}"));
                                // The body is a JSON string literal, so the surrounding double
                                // quotes are trimmed: a body of "abc" in quotes is stored as abc.
                                // The hub service below is then built from this value.
                                Settings.NotificationHubId = (await iOsRegistrationIdResponse.Content.ReadAsStringAsync()).Trim('"');
                            }

                            var azureNotificationHubsServices = new AzureNotificationHubsServices(Settings.NotificationHubId);
                            // The tag is UserTagPrefix followed by the user id, so user 42 gets
                            // the prefix plus "42". LogoutAsync removes a tag of the same form and
                            // IsNotifyRegister queries it.
                            azureNotificationHubsServices.AddTag($"{ApiConstants.UserTagPrefix}{userToken.User.Id.ToString()}");
                        
                            return true;
                        // The server's error text is passed to the caller through Settings rather
                        // than thrown.
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = await response.Content.ReadAsStringAsync();
                            return false;
                        // 404 and every other status return false and leave the error fields in
                        // Settings untouched.
                        case HttpStatusCode.NotFound:
                        default:
                            return false;
                    }
                }
                else
                {
                    // Offline, no request is sent, and the localized offline message is left for
                    // the caller.
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = AppResources.offlineMode;
                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// The hub tag is removed only when the network is available. The local sign-out (deleting
        /// the stored token and resetting Settings) runs either way. The method returns false only
        /// if something throws, and if DeleteTokenUser throws, the Settings values are not reset.
        /// </summary>
        internal async Task<bool> LogoutAsync()
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    var azureNotificationHubsServices = new AzureNotificationHubsServices(Settings.NotificationHubId);
                    azureNotificationHubsServices.RemoveTag($"{ApiConstants.UserTagPrefix}{Settings.IdUser.ToString()}");
                }

                await App.Database.DeleteTokenUser();
                Settings.SecurityToken = string.Empty;
                Settings.IdUser = 0;
                Settings.HasLoggedIn = false;
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the API for a registration under the user's tag. It returns true when the body,
        /// with its quotes trimmed, is not blank. A non-200 status or an exception gives false.
        /// Offline, it returns true without checking.
        /// </summary>
        internal async Task<bool> IsNotifyRegister()
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.GetAsync(GetUrlApi($"registration/{ApiConstants.UserTagPrefix}{Settings.IdUser.ToString()}"));
                    if (response.StatusCode != HttpStatusCode.OK) return false;
                    var result = await response.Content.ReadAsStringAsync();                   
                    return !string.IsNullOrWhiteSpace(result.Trim('"'));
                }
                return true;
            }
            catch { return false; }
        }

        internal async Task<bool> PasswordResetAsync(string mail)
        {
            try
            {
                // Runs before the request. The reset URL comes from PostPasswordResetUrlApi with
                // the mail address, and the POST has no body.
                SetLanguaje();

                if (RequestCurrentNetworkState())
                {
                    var response = await Client.PostAsync(PostPasswordResetUrlApi(mail), null);
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            return true;
                        case HttpStatusCode.InternalServerError:
                            Settings.HasErrorService = true;
                            Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
                            return false;
                        case HttpStatusCode.NotFound:
                        default:
                            return false;
                    }
                }
                else
                {
                    // Offline, this clears the error flag and message, unlike LoginAsync's offline
                    // path. The caller gets false with no message to show.
                    Settings.HasErrorService = false;
                    Settings.MessageErrorservice = string.Empty;
                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Has no connectivity check, so network failures end in the catch and return false. On 200
        /// the server returns a fresh user token, which is saved and then loaded into Settings.
        /// </summary>
        internal async Task<bool> ChangePasswordAsync(string oldPassword, string newPassword)
        {
            try
            {
                SetToken();

                var passwordModel = new ChangePasswordModel { OldPassword = oldPassword, NewPassword = newPassword };
                var response = await Client.PostAsync(GetUrlApi("users/changePassword"), GetContent(passwordModel));
                
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        var jsonUserToken = await response.Content.ReadAsStringAsync();
                        var userToken = JsonConvert.DeserializeObject<UserToken>(jsonUserToken);
                        await App.Database.SaveJsonTokenUserAsync(jsonUserToken, userToken.User.Id);
                        await LoadProfile(userToken);
                        return true;
                    case HttpStatusCode.InternalServerError:
                        Settings.HasErrorService = true;
                        Settings.MessageErrorservice = response.Content.ReadAsStringAsync().Result;
                        return false;
                    case HttpStatusCode.NotFound:
                    default:
                        return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// The language sent as a query parameter comes from Settings.DefaultLanguaje. Any failure
        /// (request, parse, or a null Client) falls back to the "not available" texts and the
        /// default icon.
        /// </summary>
        internal async Task GetProfileAsync()
        {
            try
            {
                SetTokenWithLanguage();
                var languaje = Settings.DefaultLanguaje;

                var response = await Client.GetAsync(GetUrlApi($"profile?lang={languaje}"));
                var result = await response.Content.ReadAsStringAsync();
                var editProfileModel = JsonConvert.DeserializeObject<EditProfileModel>(result);
                Settings.Company = editProfileModel.Client.Name;
                // Department may be null, and then Position becomes null.
                Settings.Position = editProfileModel.Department?.Name;
                // When the returned URL is the empty string, the image already set by LoadProfile
                // is kept.
                if (editProfileModel.ProfilePhotoUrl != string.Empty)
                    Settings.ProfileImage = editProfileModel.ProfilePhotoUrl;
            }
            catch
            {
                // The culture is set first so the fallback strings resolve in the user's culture.
                AppResources.Culture = Settings.CultureInfo;
                Settings.Company = AppResources.notAvailable;
                Settings.Position = AppResources.notAvailable;
                Settings.ProfileImage = ApiConstants.IconProfile;
            }
        }

        internal async Task<bool> UpdateProfileAsync(EditProfileRequestModel profileModel)
        {
            try
            {
                if (RequestCurrentNetworkState())
                {
                    SetToken();
                    var response = await Client.PostAsync(GetUrlApi("profile"), GetContent(profileModel));
                    var jsonUserToken = await response.Content.ReadAsStringAsync();
                    // The body is parsed as a user token before the status is checked. A body that
                    // is not a token throws, and the catch returns false.
                    var userToken = JsonConvert.DeserializeObject<UserToken>(jsonUserToken);
                
                    await App.Database.SaveJsonTokenUserAsync(jsonUserToken, userToken.User.Id);
                    await LoadProfile(userToken);

                    return response.IsSuccessStatusCode;
                }
                else
                {
                    Settings.HasErrorService = true;
                    Settings.MessageErrorservice = AppResources.offlineMode;

                    return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Restores a session from the stored token JSON, for example at startup. Any failure (no
        /// stored row, bad JSON) only clears SecurityToken.
        /// </summary>
        public async Task LoadProfileFromDataBase()
        {
            try
            {
                var jsonToken = await App.Database.GetTokenUserAsync();
                var userToken = JsonConvert.DeserializeObject<UserToken>(jsonToken.Token);
                await LoadProfile(userToken);
            }
            catch
            {
                Settings.SecurityToken = string.Empty;
            }
        }

        /// <summary>
        /// Copies the token's user fields into Settings and marks the user as logged in. It then
        /// awaits GetProfileAsync, which catches its own errors, so any exception here comes from
        /// these assignments, such as a null Role.
        /// </summary>
        private async Task LoadProfile(UserToken userToken)
        {
            Settings.SecurityToken = userToken.Token;
            Settings.MustChangePassword = userToken.User.MustChangePassword;
            Settings.UserName = userToken.User.FullName;
            Settings.Name = userToken.User.Name;
            Settings.Surname = userToken.User.Surname;
            Settings.IdUser = userToken.User.Id;
            Settings.IdClient = userToken.User.ClientId;
            // Chat identity built from client and user ids: client 7 and user 42 give
            // "userId-7-42".
            Settings.IdUserChatTask = $"userId-{userToken.User.ClientId}-{userToken.User.Id}";
            Settings.RoleId = userToken.User.Role.Id;
            // An empty or null photo URL falls back to the default icon, and HasProfileImage
            // records which case applied.
            Settings.ProfileImage = !string.IsNullOrEmpty(userToken.User.ProfilePhotoUrl) ? userToken.User.ProfilePhotoUrl : ApiConstants.IconProfile;
            Settings.HasProfileImage = !string.IsNullOrEmpty(userToken.User.ProfilePhotoUrl);
            Settings.HasLoggedIn = true;

            await GetProfileAsync();
        }
    }
}
