/*
 * Builds the item template that shows each row's profile photo as a small round cached image.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Models;
using zenvevan.Core.Helpers;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailInactivePlanPage
    {
        private static DataTemplate CreateProfilePhotoTemplate()
        {
            // The factory runs for each templated item, so every row gets its own image bound to
            // that item's ProfilePhotoUrl.
            return new DataTemplate(() =>
            {
                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20
                };
                photo.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
                // The circle crop applies to the loaded picture, and AspectFit keeps it inside the
                // 20 by 20 box.
                photo.Transformations.Add(new CircleTransformation());
                return photo;
            });
        }
    }
}
