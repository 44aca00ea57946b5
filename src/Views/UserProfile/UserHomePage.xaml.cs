/*
 * Shows the signed-in user's name and, each time the page appears, loads their aircraft list
 * through a guarded service call and hands it to the MyAircrafts list. Any failure during loading
 * is swallowed, so the list receives null instead. Selecting an aircraft passes it to
 * AircraftsList.AircraftDetailGuard. A helper builds a circular 20x20 cached-image template bound
 * to PicUrl.
 */
using zenvevan.Models.DataSchemeModels;
using zenvevan.Models.DataTransferModels;
using zenvevan.Services;
using zenvevan.Utils;
using zenvevan.Views.Aircraft;
using zenvevan.Views.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace zenvevan.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserHomePage : BaseContentPage
    {
        public UserHomePage()
        {
            InitializeComponent();

            // Pios.Session.user must already be set when the page is constructed.
            UserNameLabel.Text = Pios.Session.user.FirstName + " " + Pios.Session.user.LastName;
        }

        protected override async void OnAppearing()
        {
            // Runs on every appearance, so the list reloads each time the page is shown.
            UserAircrafts = await GetUserAircraftsAsync();
        }

        public bool firstAppeared = false;

        protected override void OnAppear()
        {
            // The flag flips to true on the first OnAppear call and stays true afterwards.
            if (!firstAppeared)
            {
                firstAppeared = true;
            }

        }

        async Task<List<Aircraft.Aircraft>> GetUserAircraftsAsync()
        {
            List<Aircraft.Aircraft> a = null;
            try
            {
                // The result reaches a only through the lambda's assignment, and the empty catch
                // leaves a null on any exception.
                await End<RefreshOperation>.Func<List<Aircraft.Aircraft>>(async () =>
                     a = await Services.Guard.AircraftListGuard(async () =>
                     await Services.Resolver.AircraftListService(AircraftListServiceType.GetAll))
                );
            } catch { };
            return a;
        }

        List<Aircraft.Aircraft> _UserAircrafts;
        public List<Aircraft.Aircraft> UserAircrafts
        {
            get => _UserAircrafts;
            private set
            {
                _UserAircrafts = value;
                // The backing field updates at once, while ItemsSource is set on the main thread
                // because this setter can run after an await.
                MainThread.BeginInvokeOnMainThread(()=>
                    MyAircrafts.ItemsSource = value
                );
            }
        }

        async void AircraftSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection or an item of any other type is ignored.
            if (e.SelectedItem is Aircraft.Aircraft aircraft)
            {
                await AircraftsList.AircraftDetailGuard(aircraft);
            }
        }

        static DataTemplate CreateAircraftPictureTemplate()
        {
            return new DataTemplate(() =>
            {
                var picture = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20
                };
                picture.SetBinding(CachedImage.SourceProperty, "PicUrl");
                // Crops each 20x20 aspect-fit picture to a circle.
                picture.Transformations.Add(new CircleTransformation());
                return picture;
            });
        }
    }
}
