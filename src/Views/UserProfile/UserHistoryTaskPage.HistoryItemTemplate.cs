/*
 * Builds the row template for a task-history list and resolves the styling resources it uses. Each
 * row is a one-row, four-column grid: a time label, a vertical line with a dot drawn over it, a
 * circular cached profile photo, and a word-wrapped description, all bound to properties of the
 * item. FindResource checks the page's own resources first, then the application's, and throws if
 * the key is in neither.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace zenvevan.Views.UserProfile {
    public partial class UserHistoryTaskPage : global::zenvevan.Views.Base.BaseContentPage {

        /// <summary>
        /// The lambda runs once per displayed item, so each row gets its own controls and
        /// FindResource is called at row creation.
        /// </summary>
        private DataTemplate CreateHistoryItemTemplate() {
            return new DataTemplate(() => {
                var grid = new Grid {
                    Padding = new Thickness(10, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Fixed column widths of 60, 10 and 40 give the time, the timeline and the photo;
                // the star column gives the description all remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var timeLabel = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 60
                };
                timeLabel.SetBinding(Label.TextProperty, "StringTimeHistory");
                grid.Children.Add(timeLabel, 0, 0);

                var timeLine = new BoxView {
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 2
                };
                // Line and dot share column 1; the dot is added after the line, so it is drawn on
                // top, pushed 10 down by its top margin.
                grid.Children.Add(timeLine, 1, 0);

                var dot = new Image {
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("yellow_dot.png"),
                    VerticalOptions = LayoutOptions.Start
                };
                grid.Children.Add(dot, 1, 0);

                var photo = new CachedImage {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 30
                };
                photo.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
                // The transformation crops the bound photo to a circle inside the 30 by 30 box.
                photo.Transformations.Add(new CircleTransformation());
                grid.Children.Add(photo, 2, 0);

                var description = new Label {
                    FontSize = (double)FindResource("fontMicro"),
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = (Color)FindResource("p_DarkBlue"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                description.SetBinding(Label.TextProperty, "Description");
                grid.Children.Add(description, 3, 0);

                return grid;
            });
        }

        /// <summary>
        /// Page resources take precedence over application resources for the same key.
        /// </summary>
        private object FindResource(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new System.Collections.Generic.KeyNotFoundException(key);
        }
    }
}
