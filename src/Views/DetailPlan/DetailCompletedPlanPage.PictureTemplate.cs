/*
 * Supplies a data template that shows each bound item's PicUrl as a small circular cached image.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.LocalNotification;
using zenvevan.Models;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.DetailPlan
{
	public partial class DetailCompletedPlanPage : BaseContentPage
    {
        private static DataTemplate CreatePictureTemplate()
        {
            // The factory runs for each templated item, so every item gets its own image view.
            return new DataTemplate(() =>
            {
                CachedImage cachedImage = new CachedImage();
                cachedImage.Aspect = Aspect.AspectFit;
                cachedImage.HeightRequest = 20.0;
                // The path is resolved against the item's binding context, not the page.
                cachedImage.SetBinding(CachedImage.SourceProperty, "PicUrl");
                cachedImage.VerticalOptions = LayoutOptions.Center;
                cachedImage.WidthRequest = 20.0;
                // Crops the loaded picture to a circle inside the 20 by 20 box.
                cachedImage.Transformations.Add(new CircleTransformation());
                return cachedImage;
            });
        }
    }
}
