/*
 * Builds in code the card that shows one completed plan as a list cell: a ViewCell wrapping a
 * framed two-row grid. The top row is a dark header with an icon, status, name, dates, an
 * assistance marker and progress, and the bottom row holds a description and a details button.
 * Colours, converters and the name line limit are looked up by key through FindResource, which
 * checks the page's own resources before the application's. Every shown value is bound to the
 * cell's binding context, so the same structure serves whichever plan item the list assigns to it.
 */
using System;
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    public partial class CompletedPlanPage : BaseContentPage
    {
        /// <summary>
        /// Looks in the page's ResourceDictionary first and only falls back to the application-wide
        /// dictionary when the page has no such key; that indexer throws when the key is missing
        /// there too, so a typo in a key fails at cell creation rather than rendering a default.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Each call builds a fresh, independent element tree and subscribes the details handler
        /// once on that tree's button; nothing is shared between cells except resources.
        /// </summary>
        private ViewCell CreatePlanCell()
        {
            var cell = new ViewCell();

            var cardFrame = new Frame
            {
                Margin = new Thickness(10, 10, 10, 5),
                Padding = new Thickness(0),
                CornerRadius = 10f,
                HasShadow = false,
                IsClippedToBounds = true
            };

            var cardGrid = new Grid { Padding = new Thickness(0) };
            // Card rows have fixed heights, 180 for the header and 110 for the footer, so every
            // card is the same size regardless of text length; longer text is truncated instead of
            // growing the cell.
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(180) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });

            var headerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(20, 10, 20, 0),
                BackgroundColor = (Color)FindResource("p_DarkBlue")
            };
            Grid.SetRow(headerGrid, 0);

            var contentGrid = new Grid { Padding = new Thickness(0) };
            // headerGrid defines no rows of its own, so row 0 is its single implicit row and
            // contentGrid fills it inside the header's padding.
            Grid.SetRow(contentGrid, 0);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            var iconColumn = new ColumnDefinition();
            // The icon column's width comes from the item's Icon through the PlanIconToWidth
            // converter, and the star column beside it takes whatever width the icon and the fixed
            // 40-unit column leave.
            iconColumn.SetBinding(ColumnDefinition.WidthProperty,
                new Binding("Icon", converter: (IValueConverter)FindResource("PlanIconToWidth")));
            contentGrid.ColumnDefinitions.Add(iconColumn);
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var iconImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(iconImage, 0);
            Grid.SetColumn(iconImage, 0);
            // Visibility and source are both driven by Icon, the first through the
            // PlanIconToBoolVisibility converter and the second directly.
            iconImage.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Icon", converter: (IValueConverter)FindResource("PlanIconToBoolVisibility")));
            iconImage.SetBinding(Image.SourceProperty, new Binding("Icon"));
            contentGrid.Children.Add(iconImage);

            var infoStack = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(infoStack, 0);
            Grid.SetColumn(infoStack, 1);

            var statusFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 10f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Start,
                IsClippedToBounds = true
            };
            var statusView = new ContentView
            {
                Padding = new Thickness(10, 2, 10, 2),
                BackgroundColor = (Color)FindResource("p_Green"),
                HorizontalOptions = LayoutOptions.Start
            };
            var statusLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = (Color)FindResource("p_LightGray")
            };
            // Only the text depends on State via the StatusChecker converter; the badge background
            // stays the same green resource for every state.
            statusLabel.SetBinding(Label.TextProperty,
                new Binding("State", converter: (IValueConverter)FindResource("StatusChecker")));
            statusView.Content = statusLabel;
            statusFrame.Content = statusView;
            infoStack.Children.Add(statusFrame);

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = (int)FindResource("maxLines"),
                TextColor = (Color)FindResource("p_Yellow")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            infoStack.Children.Add(nameLabel);

            var activatedLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("p_LightGray")
            };
            activatedLabel.SetBinding(Label.TextProperty, new Binding("ActivatedSince"));
            infoStack.Children.Add(activatedLabel);

            var completedLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("p_LightGray")
            };
            completedLabel.SetBinding(Label.TextProperty, new Binding("CompletedSince"));
            infoStack.Children.Add(completedLabel);

            contentGrid.Children.Add(infoStack);

            // Uses the third column, which is fixed at 40 units, so the 35-unit-wide image fits
            // with a little spare room.
            var assistanceImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = ImageSource.FromFile("needAssistance.png"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 35
            };
            Grid.SetRow(assistanceImage, 0);
            Grid.SetColumn(assistanceImage, 2);
            // The marker appears only while the item's HasAssistances value is true; the image
            // file itself is the same for every card.
            assistanceImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAssistances"));
            contentGrid.Children.Add(assistanceImage);

            var progressStack = new StackLayout();
            Grid.SetRow(progressStack, 1);
            // Placed in contentGrid's second row, which is fixed at 50 units, and spans all three
            // columns so the bar is not squeezed by the icon or marker columns.
            Grid.SetColumnSpan(progressStack, 3);

            var progressBar = new ProgressBar
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ProgressColor = (Color)FindResource("p_Green"),
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 400
            };
            // ProgressBar expects a fraction from 0 to 1 in Progress, while the readable text
            // below it comes separately from ProgressString, so the two values have to be kept
            // consistent by the item.
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("Progress"));
            progressStack.Children.Add(progressBar);

            var progressLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = (Color)FindResource("p_LightGray")
            };
            progressLabel.SetBinding(Label.TextProperty, new Binding("ProgressString"));
            progressStack.Children.Add(progressLabel);

            contentGrid.Children.Add(progressStack);
            headerGrid.Children.Add(contentGrid);
            cardGrid.Children.Add(headerGrid);

            var footerGrid = new Grid
            {
                Margin = new Thickness(20, 10, 20, 10),
                Padding = new Thickness(0)
            };
            Grid.SetRow(footerGrid, 1);

            var footerStack = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };

            // Up to three lines are allowed before tail truncation, which keeps the text inside
            // the fixed 110-unit footer alongside the separator and button.
            var descriptionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3,
                TextColor = (Color)FindResource("p_DarkBlue")
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            footerStack.Children.Add(descriptionLabel);

            var separator = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400,
                Color = (Color)FindResource("p_DarkBlue")
            };
            footerStack.Children.Add(separator);

            var detailsButton = new Button
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)FindResource("p_DarkBlue"),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.End,
                Text = " > ",
                TextColor = (Color)FindResource("p_LightGray"),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100
            };
            // Binding to "." makes the button's context the plan item itself, so
            // OnViewDetails_Clicked can take the item from the sender's BindingContext rather than
            // from the list's selection.
            detailsButton.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            detailsButton.Clicked += new EventHandler(OnViewDetails_Clicked);
            footerStack.Children.Add(detailsButton);

            footerGrid.Children.Add(footerStack);
            cardGrid.Children.Add(footerGrid);

            // The frame rounds and clips the card, so the dark header colour follows the 10-unit
            // corners instead of overflowing them.
            cardFrame.Content = cardGrid;
            cell.View = cardFrame;
            return cell;
        }
    }
}
