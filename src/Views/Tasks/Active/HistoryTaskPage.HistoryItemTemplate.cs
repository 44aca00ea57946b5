/*
 * Builds the row layout for the history list and supplies the resource lookup that styles it. Each
 * row is a four-column grid: a bound time, a grey vertical line with a dot over it, a round
 * profile photo, and a wrapping description. The grid sits inside a padded stack wrapped in a
 * ViewCell. HistoryItemTemplate gives out the same row content through the page it is linked to in
 * root.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Tasks.Active
{
    public partial class HistoryTaskPage : Base.BaseContentPage
    {
        private ContentView MainContent;
        private SearchBar SearchBar;
        private DatePicker datePiker;
        private Image imgIconPlan;
        private Label lblPlanName;
        private Picker GroupList;
        private ListView ListHistory;
        private Image tab_chat;
        private Image tab_task;
        private Image tab_history_task;
        private ActivityIndicator activityIndicator;

        private sealed class HistoryItemTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate is called, or the call fails with a
            /// NullReferenceException.
            /// </summary>
            internal HistoryTaskPage root;

            /// <summary>
            /// Each call builds a new DataTemplate and returns one freshly created cell from it.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateHistoryItemTemplate().CreateContent();
        }

        private DataTemplate CreateHistoryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // A single Auto row lets the wrapping description set the row height.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Fixed widths of 60, 10 and 40 take 110 units. The star column gets the rest,
                // less column spacing.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var timeLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 60
                };
                timeLabel.SetBinding(Label.TextProperty, "StringTimeHistory");
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 0);
                grid.Children.Add(timeLabel);

                // FillAndExpand stretches the line over the whole row height, however tall the
                // description makes it.
                var timeline = new BoxView
                {
                    BackgroundColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 2
                };
                Grid.SetRow(timeline, 0);
                Grid.SetColumn(timeline, 1);
                grid.Children.Add(timeline);

                // It goes in column 1 like the line and is added after it, so it draws on top. The
                // top margin of 10 lowers it below the row's top edge.
                var dot = new Image
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("yellow_dot.png"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(dot, 0);
                Grid.SetColumn(dot, 1);
                grid.Children.Add(dot);

                var photo = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 30
                };
                photo.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
                // Crops the 30 by 30 photo to a circle.
                photo.Transformations.Add(new CircleTransformation());
                Grid.SetRow(photo, 0);
                Grid.SetColumn(photo, 2);
                grid.Children.Add(photo);

                var descriptionLabel = new Label
                {
                    FontSize = (double)FindResource("fontMicro"),
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = (Color)FindResource("p_DarkBlue"),
                    VerticalTextAlignment = TextAlignment.Start
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                Grid.SetRow(descriptionLabel, 0);
                Grid.SetColumn(descriptionLabel, 3);
                grid.Children.Add(descriptionLabel);

                // The horizontal margin of 20 insets each side. A 360-wide cell leaves 320 for the
                // grid.
                var stack = new StackLayout
                {
                    Margin = new Thickness(20, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                stack.Children.Add(grid);

                return new ViewCell { View = stack };
            });
        }

        /// <summary>
        /// Checks the page's own Resources first, then falls back to the application-wide
        /// dictionary.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
