/*
 * Backs a page built from its XAML markup, whose one action pops the page off the modal navigation
 * stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage
    {
        public ForgotPassword()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The handler returns void because event handlers must.
        /// </summary>
        async void BackLogin_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
