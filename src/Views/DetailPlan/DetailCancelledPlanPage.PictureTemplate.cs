/*
 * Builds a data template that shows each item's picture as a small circular cached image bound to
 * its PicUrl property.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zenvevan.Views.Base;

namespace zenvevan.Views.DetailPlan {
    public partial class DetailCancelledPlanPage : BaseContentPage {

        private DataTemplate CreatePicTemplate () {
            // The factory runs for each item the template renders, so every item gets its own
            // image view.
            return new DataTemplate (() => {
                var image = new CachedImage {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center
                };
                image.SetBinding (CachedImage.SourceProperty, "PicUrl");
                // Crops the loaded picture to a circle.
                image.Transformations.Add (new CircleTransformation ());
                return image;
            });
        }
    }
}
