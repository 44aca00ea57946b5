/*
 * Login page code-behind that passes an optional action to the view model from the XAML binding
 * context and opens the forgot-password page modally. It also keeps the English and Spanish
 * toggles opposite each other, saving the chosen language and culture to settings and applying
 * that culture to the app resources.
 */
using zenvevan.Core.Behaviors;
using zenvevan.Core.Helpers;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using Plugin.Settings;
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage {
        LoginViewModel loginViewModel;

        public LoginPage(string action = null) {
            InitializeComponent();
            // The cast assumes the XAML sets a LoginViewModel as BindingContext during
            // InitializeComponent.
            loginViewModel = (LoginViewModel)BindingContext;
            loginViewModel.Action = action;

            // Any stored language other than English checks Spanish.
            if ((Settings.DefaultLanguaje == ApiConstants.LanguajeEn)) {
                english.IsChecked = true;
            }
            else {
                spanish.IsChecked = true;
            }
        }

        async void ForgotTaped(object sender, System.EventArgs args) {
            await Navigation.PushModalAsync(new NavigationPage(new ForgotPassword()));
        }

        void spanish_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e) {
            english.IsEnabled = false;
            // Setting english to the opposite fires its handler, which writes back spanish's
            // current value, so the pair settles without looping.
            english.IsChecked = !spanish.IsChecked;
            english.IsEnabled = true;

            // Only the newly checked side writes settings.
            if (!e.Value)
                return;

            Settings.DefaultLanguaje = ApiConstants.LanguajeEs;
            Settings.DefaultCulture = ApiConstants.CultureEs;
            AppResources.Culture = Settings.CultureInfo;
        }

        void english_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e) {
            spanish.IsEnabled = false;
            // Mirrors the Spanish handler.
            spanish.IsChecked = !english.IsChecked;
            spanish.IsEnabled = true;

            if (!e.Value)
                return;

            Settings.DefaultLanguaje = ApiConstants.LanguajeEn;
            Settings.DefaultCulture = ApiConstants.CultureEn;
            AppResources.Culture = Settings.CultureInfo;
        }
    }
}
