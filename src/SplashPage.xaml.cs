/*
 * Shows a yellow splash screen with a centred image, then, once the page appears, picks the page
 * that replaces the app's main page. If the database holds a token, the stored profile is loaded
 * first. The user goes to login when there is no security token or a password change is required.
 * Otherwise, if the notification-registration check returns false, the app logs in again with the
 * saved email and password before routing by role. Users and admins get different main pages, and
 * any other role or a failed re-login falls back to login.
 */
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Views;
using zenvevan.Views.UserProfile;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace zenvevan
{
    public class SplashPage : ContentPage
    {

        Image splashImage;
        /// <summary>
        /// Passed unchanged to whichever page replaces the splash.
        /// </summary>
        private string action;

        public SplashPage(string action = null)
        {
            this.action = action;

            NavigationPage.SetHasNavigationBar(this, false);

            var layout = new AbsoluteLayout();

            splashImage = new Image
            {
                Source = "splash.png",
                WidthRequest = 183,
                HeightRequest = 128
            };

            // PositionProportional with bounds 0.5, 0.5 centres the image, while AutoSize keeps
            // its requested 183 by 128 size.
            AbsoluteLayout.SetLayoutFlags(splashImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(splashImage,
              new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            layout.Children.Add(splashImage);

            BackgroundColor = Color.FromHex("#FFDB00");

            Content = layout;
        }

        protected async override void OnAppearing()
        {

            base.OnAppearing();
            // Awaiting the one-second scale animation keeps the splash visible before any routing
            // happens.
            await splashImage.ScaleTo(1, 1000);

            // The profile load is awaited so it finishes before Settings is read below.
            if (await App.Database.ExistTokenAsync())
            {
                var securityService = new SecurityServices();
                await securityService.LoadProfileFromDataBase();
            }

            if (string.IsNullOrEmpty(Settings.SecurityToken) || Settings.MustChangePassword)
            {
                Application.Current.MainPage = new LoginPage(action);
            }
            else
            {
                var securityService = new SecurityServices();
                // A false result triggers re-authentication, and both the stored email and the
                // secure-storage password must be non-empty to try it.
                if (!(await securityService.IsNotifyRegister()))
                {
                    var username = Settings.UserEmail;
                    var savePassword = await SecureStorage.GetAsync(ApiConstants.User_Password);
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(savePassword))
                    {
                        var isValidUser = await securityService.LoginAsync(username, savePassword);
                        if (isValidUser)
                        {
                            // Role 'User' opens UserMainPage, 'Admin' opens MainPage, and any
                            // other role id returns to LoginPage.
                            switch (Settings.RoleId)
                            {
                                case (int)Roles.User:
                                    Application.Current.MainPage = new UserMainPage(action);
                                    break;
                                case (int)Roles.Admin:
                                    Application.Current.MainPage = new MainPage(action);
                                    break;
                                default:
                                    Application.Current.MainPage = new LoginPage(action);
                                    break;
                            }

                        }
                        else
                        {
                            Application.Current.MainPage = new LoginPage(action);
                        }

                    }
                    else
                    {
                        Application.Current.MainPage = new LoginPage(action);
                    }
                }
                else
                {
                    // Same role routing as above, reached without a fresh login.
                    switch (Settings.RoleId)
                    {
                        case (int)Roles.User:
                            Application.Current.MainPage = new UserMainPage(action);
                            break;
                        case (int)Roles.Admin:
                            Application.Current.MainPage = new MainPage(action);
                            break;
                        default:
                            Application.Current.MainPage = new LoginPage(action);
                            break;
                    }
                }

            }
        }
    }
}
