/*
 * Defines a shared data template that builds a 20 by 20, centered, circle-cropped image for each
 * bound item, loading its picture from the item's PicUrl value.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using zenvevan.Views.Base;
using Xamarin.Forms;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailActivePlanPage : BaseContentPage
    {
        /// <summary>
        /// Static, so every page instance shares one template, and the factory runs again for each
        /// item view it creates.
        /// </summary>
        private static readonly DataTemplate LoadDataTemplate = new DataTemplate(() =>
        {
            CachedImage cachedImage = new CachedImage()
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
            };
            // The path is resolved against each item's binding context, so items must expose a
            // PicUrl property.
            cachedImage.SetBinding(CachedImage.SourceProperty, "PicUrl");
            // The loaded picture is cropped to a circle before it is shown.
            cachedImage.Transformations.Add(new CircleTransformation());
            return cachedImage;
        });
    }
}
