/*
 * Builds the item template for the page's tag list, where each tag is a rounded frame around a
 * label bound to TagName, tapping it calls TagFilter_Tapped, and its background follows IsSelected
 * through a converter. FindStaticResource supplies the text color and the converter.
 */
using FFImageLoading.Forms;
using zenvevan.Core.Helpers;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailActivePlanPage : BaseContentPage
    {
        private DataTemplate CreateTagTemplate()
        {
            // The factory runs once per rendered item, so every tag gets its own label, recognizer
            // and resource lookups.
            return new DataTemplate(() =>
            {
                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)FindStaticResource("p_DarkBlue")
                };
                tagLabel.SetBinding(Label.TextProperty, "TagName");

                var tagTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tagTapGesture.Tapped += TagFilter_Tapped;
                tagLabel.GestureRecognizers.Add(tagTapGesture);

                var tagFrame = new Frame
                {
                    Padding = new Thickness(3),
                    CornerRadius = 5f,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = tagLabel
                };
                tagFrame.SetBinding(
                    VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("SelectedTagColorConverter")));

                return tagFrame;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources win over application resources with the same key, and null comes back
            // only when neither holds it.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
