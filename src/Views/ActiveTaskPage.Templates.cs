/*
 * Builds the page's item templates in code rather than XAML: one shows a small round profile photo
 * from an item's ProfilePhotoUrl, the other shows a file as an icon above its name, both taken
 * from the item's Name. Resources these templates need, such as a converter and a font size, are
 * looked up through GetStaticResource, which searches the page first and then the application.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using zenvevan.Controls;
using zenvevan.Core.Helpers;
using Plugin.LocalNotification;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using zenvevan.Views.Base;
using zenvevan.Views.CustomControls;
using zenvevan.Views.Chat;
using zenvevan.Core.Services;
using FFImageLoading.Work;
using MvvmHelpers;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace zenvevan.Views
{
    public partial class ActiveTaskPage : BaseContentPage
    {
        #region VARIABLES

        #endregion

        #region PLANTILLAS

        private DataTemplate CreateProfilePhotoTemplate()
        {
            // The factory runs once per rendered item, so each item gets its own 30x30
            // CachedImage, cropped to a circle.
            return new DataTemplate(() =>
            {
                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };
                photo.SetBinding(CachedImage.SourceProperty, new Binding("ProfilePhotoUrl"));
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

                var icon = new Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                // The converter turns the file name into an icon source; if the resource is
                // absent, the binding gets a null converter and passes the name through unchanged.
                icon.SetBinding(Image.SourceProperty, new Binding("Name", converter: (IValueConverter)GetStaticResource("PdfPngIconConverter")));
                layout.Children.Add(icon);

                // The "fontPico" resource must exist and hold a double, since unboxing a null or
                // other type here throws.
                var name = new Label
                {
                    FontSize = (double)GetStaticResource("fontPico")
                };
                name.SetBinding(Label.TextProperty, new Binding("Name"));
                layout.Children.Add(name);

                return layout;
            });
        }

        /// <summary>
        /// A page-level resource overrides an application-level one with the same key; null means
        /// neither has it.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        #endregion

        #region LLAMADAS AJAX
     
    #endregion
          
     
    }
}
