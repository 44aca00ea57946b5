/*
 * Shows and edits the user's profile and photo through an EditProfileViewModel that is the page's
 * binding context. On initialization the view model is filled from the stored Settings values. The
 * photo handlers either pick an image and store it on the view model as a base64 data URI, or
 * clear it and show the default icon. Both handlers first check network status and show an offline
 * message instead of changing anything. The isComingFromPicture flag stops the reappearance after
 * the picker from reloading Settings over the new photo.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : BaseContentPage
    {
        /// <summary>
        /// True only while the photo picker is open; DoInitialize reads it to skip the reload.
        /// </summary>
        bool isComingFromPicture;
        readonly SecurityServices securityServices;
        readonly EditProfileViewModel editProfileViewModel;

        public ProfilePage()
        {
            InitializeComponent();

            ForceRefreshOnAppearing = true;

            securityServices = new SecurityServices();
            editProfileViewModel = new EditProfileViewModel();

            BindingContext = editProfileViewModel;
        }

        protected override Task DoInitialize()
        {
            // LoadProfile resets UpdateProfilePhoto and MyPhoto.Source from Settings, so running
            // it after returning from the picker or on resume would discard a photo the user has
            // just picked or removed.
            if (!isComingFromPicture && !FromOnResume)
            {
                LoadProfile();
            }

            return Task.CompletedTask;
        }

        void LoadProfile()
        {
            try
            {
                editProfileViewModel.LoadingIndicatorVisible = true;

                editProfileViewModel.Name.Value = Settings.Name;
                editProfileViewModel.Surname.Value = Settings.Surname;
                // RoleId gets a new validatable object here, while the other fields keep their
                // existing objects and only have their Value set.
                editProfileViewModel.RoleId = new Core.Validations.ValidatableObject<int> { Value = Settings.RoleId };
                editProfileViewModel.Company.Value = Settings.Company;
                editProfileViewModel.Position.Value = Settings.Position;
                editProfileViewModel.Phone.Value = Settings.Phone;
                editProfileViewModel.UpdateProfilePhoto = false;
                MyPhoto.Source = Settings.ProfileImage;
                editProfileViewModel.HasImage = Settings.HasProfileImage;
                editProfileViewModel.Message = string.Empty;
                // The button label tracks HasImage, so a tap removes the existing photo or offers
                // to add one.
                editProfileViewModel.AddRemoveUserPicText = editProfileViewModel.HasImage ? AppResources.lblRemovePic : AppResources.lblAddPic;

                editProfileViewModel.LoadingIndicatorVisible = false;
            }
            catch
            {
                // Any failure while copying settings leaves the fields partly filled but still
                // hides the loading indicator.
                editProfileViewModel.LoadingIndicatorVisible = false;
            }
        }

        async void EditImage(object sender, EventArgs args)
        {
            if (securityServices.StatusNetwork)
            {
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    isComingFromPicture = true;

                    // Stays null when the user cancels or the picker throws, which skips the whole
                    // update below.
                    Plugin.Media.Abstractions.MediaFile file = null;
                    try
                    {
                        file = await CrossMedia.Current.PickPhotoAsync();
                    }
                    catch (Exception)
                    {
                        // A refused permission or a failing picker is taken as a cancelled pick.
                    }

                    // The flag is cleared once the picker returns, even when the user cancels or
                    // the picker fails, so only the reappearance caused by the picker skips the
                    // reload.
                    isComingFromPicture = false;

                    if (file != null)
                    {
                        var stream = file.GetStream();
                        string stringImage;

                        using (var memoryStream = new MemoryStream())
                        {
                            // The full image is copied into memory so its bytes can be
                            // base64-encoded in one call.
                            stream.CopyTo(memoryStream);
                            stringImage = Convert.ToBase64String(memoryStream.ToArray());

                            if (stringImage.Contains("data:image"))
                                editProfileViewModel.ProfilePhotoBase64.Value = stringImage;
                            else
                                editProfileViewModel.ProfilePhotoBase64.Value = $"data:image/jpeg;base64,{stringImage}";

                            // Marks the photo as changed; LoadProfile sets this back to false.
                            editProfileViewModel.UpdateProfilePhoto = true;

                            editProfileViewModel.HasImage = true;
                        }

                        file.Dispose();

                        // The factory decodes stringImage again each time the image needs a
                        // stream, so it does not depend on the picked file disposed just above.
                        MyPhoto.Source = ImageSource.FromStream(() =>
                        {
                            return new MemoryStream(Convert.FromBase64String(stringImage));
                        });

                        editProfileViewModel.AddRemoveUserPicText = AppResources.lblRemovePic;
                    }
                }

            }
            else
            {
                editProfileViewModel.Message = AppResources.offlineMode;
            }
        }

        void RemovePic_Tapped(object sender, EventArgs e)
        {
            editProfileViewModel.Message = string.Empty;

            if (securityServices.StatusNetwork)
            {
                if (editProfileViewModel.HasImage)
                {
                    // An empty base64 value together with UpdateProfilePhoto set to true records
                    // the removal, and the default profile icon takes the photo's place.
                    editProfileViewModel.ProfilePhotoBase64.Value = string.Empty;
                    editProfileViewModel.UpdateProfilePhoto = true;
                    editProfileViewModel.HasImage = false;
                    MyPhoto.Source = ApiConstants.IconProfile;
                    editProfileViewModel.AddRemoveUserPicText = AppResources.lblAddPic;
                }
                else
                {
                    // With no photo, the same tap opens the picker; EditImage repeats the network
                    // check and does not use the null sender or arguments.
                    EditImage(null, null);
                }
            }
            else
            {
                // Offline, the photo is left as it is and only the message changes.
                editProfileViewModel.Message = AppResources.offlineMode;
            }
        }
    }
}
