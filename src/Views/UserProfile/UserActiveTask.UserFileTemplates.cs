/*
 * Builds, in code, the item templates the page uses to show people and files. Each template
 * factory creates a fresh view per item. The photo template gives a 30x30 cached image bound to
 * the item's ProfilePhotoUrl and cropped to a circle. The file template stacks a small icon, whose
 * image comes from the item's Name through a converter, above the Name in 8-point text.
 * FindConverter resolves that converter by resource key.
 */
using zenvevan.Core.Services;
using zenvevan.Views.Base;
using zenvevan.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using Microsoft.AspNetCore.SignalR.Client;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace zenvevan.Views.UserProfile
{
    public partial class UserActiveTask : BaseContentPage
    {
        private DataTemplate CreateProfilePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                var photo = new CachedImage
                {
                    Aspect = Xamarin.Forms.Aspect.AspectFit,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };
                photo.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
                photo.Transformations.Add(new CircleTransformation());
                return photo;
            });
        }

        private DataTemplate CreateFileTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };

                var icon = new Xamarin.Forms.Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                // The converter is looked up inside the factory, so the lookup runs again for each
                // item view that is created.
                icon.SetBinding(Xamarin.Forms.Image.SourceProperty, new Binding("Name", converter: FindConverter("PdfPngIconConverter")));
                layout.Children.Add(icon);

                var name = new Label
                {
                    FontSize = 8
                };
                name.SetBinding(Label.TextProperty, "Name");
                layout.Children.Add(name);

                return layout;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            object value;
            // Page resources win over application resources. If the page holds the key but the
            // value is not a converter, `as` yields null and the application resources are never
            // checked.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
