/*
 * Builds the visual templates for a user's round profile photo and for an attached file, binding
 * each to properties of its item; the file icon uses a converter looked up by key.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using zenvevan.Views.Base;
using Xamarin.Forms;

namespace zenvevan.Views.Tasks.Planned
{
    public partial class PlannedTaskPage : BaseContentPage
    {
        private object LoadProfilePhotoTemplate()
        {
            var profilePhoto = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 40d
            };
            profilePhoto.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
            profilePhoto.VerticalOptions = LayoutOptions.Center;
            profilePhoto.WidthRequest = 40d;
            // With the equal 40 by 40 size, the circle transformation renders the photo as a round
            // avatar.
            profilePhoto.Transformations.Add(new CircleTransformation());
            return profilePhoto;
        }

        private object LoadFileTemplate()
        {
            var fileLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var fileIcon = new Image
            {
                HeightRequest = 20d
            };
            // If no converter is found, FindConverter returns null and the icon binds to Name
            // unconverted.
            fileIcon.SetBinding(Image.SourceProperty, new Binding("Name", converter: FindConverter("PdfPngIconConverter")));
            fileIcon.WidthRequest = 20d;
            fileLayout.Children.Add(fileIcon);

            var fileName = new Label
            {
                FontSize = 8d
            };
            fileName.SetBinding(Label.TextProperty, "Name");
            fileLayout.Children.Add(fileName);

            return fileLayout;
        }

        private IValueConverter FindConverter(string key)
        {
            object resource;
            // The page's resources win over the application's, and a non-converter under the key
            // returns null without checking the application.
            if (Resources != null && Resources.TryGetValue(key, out resource))
                return resource as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out resource))
                return resource as IValueConverter;
            return null;
        }
    }
}
