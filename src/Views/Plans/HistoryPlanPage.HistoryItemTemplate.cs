/*
 * Builds the row template for a list of plan history entries, showing each entry as a timeline
 * step: its time, a vertical line with a dot, a round profile photo and a wrapped description. The
 * template binds to the StringTimeHistory, ProfilePhotoUrl and Description properties of whatever
 * item becomes the cell's binding context. Font size and text colour come from FindResource, which
 * checks the page's resources before the application's.
 */
using zenvevan.Core.Helpers;
using zenvevan.Views.Base;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Services;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    public partial class HistoryPlanPage : BaseContentPage
    {
        private DataTemplate CreateHistoryItemTemplate()
        {
            // The factory runs each time the list needs a new cell, so every cell gets its own
            // views and repeats its own resource lookups.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // The single Auto row takes the height of its tallest child, usually the wrapped
                // description. The star column takes what is left after the fixed columns and
                // Grid's default 6-unit spacing: on a 360-wide cell, 360 − 40 margin − 110 − 18 =
                // 192 for text.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var lblTime = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 60
                };
                lblTime.SetBinding(Label.TextProperty, "StringTimeHistory");
                grid.Children.Add(lblTime, 0, 0);

                // The line and the dot share column 1. The dot is added later, so it draws over
                // the line, 10 units below the row's top.
                var timeLine = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 2
                };
                grid.Children.Add(timeLine, 1, 0);

                var dot = new Image
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("yellow_dot.png"),
                    VerticalOptions = LayoutOptions.Start
                };
                grid.Children.Add(dot, 1, 0);

                var imgProfile = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 30
                };
                imgProfile.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
                // The photo is loaded from the bound URL and cropped to a circle.
                imgProfile.Transformations.Add(new CircleTransformation());
                grid.Children.Add(imgProfile, 2, 0);

                var lblDescription = new Label
                {
                    FontSize = (double)FindResource("fontMicro"),
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = (Color)FindResource("p_DarkBlue"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                lblDescription.SetBinding(Label.TextProperty, "Description");
                grid.Children.Add(lblDescription, 3, 0);

                var container = new StackLayout
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                container.Children.Add(grid);

                return new ViewCell { View = container };
            });
        }

        /// <summary>
        /// The page's resources are checked first, so a page entry overrides an application entry
        /// with the same key. The method returns null when neither has the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
