/*
 * Builds in code the list cell for one cancelled plan. The cell is a rounded card whose dark upper
 * part shows the plan's icon, status, name, activation and cancellation texts, an assistance
 * marker and a progress bar, and whose lower part shows the description and a details button.
 * LoadDataTemplate makes a fresh view tree on each call and binds each changing value to the item
 * in the cell's binding context, so one template serves every row. Colors, converters and the name
 * line limit come through FindResource, which reads the owning page's resources before the
 * application's. Taps on the details button go to the page's click handler.
 */
using zenvevan.Views.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    public partial class CancelledPlanPage : BaseContentPage
    {
        /// <summary>
        /// Returning false tells Xamarin.Forms the press was not handled here, so the default back
        /// navigation still runs; returning true would swallow it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        private sealed partial class CancelledPlanCellTemplate
        {
            /// <summary>
            /// The page that owns this template. It must be assigned before LoadDataTemplate runs,
            /// because both the resource lookups and the button's Clicked subscription go through
            /// it.
            /// </summary>
            internal CancelledPlanPage root;

            /// <summary>
            /// Each call creates new, unshared views, so every row gets its own cell. The nesting
            /// is cardFrame, then cardGrid, holding headerGrid and planGrid in row 0 and
            /// detailsGrid in row 1.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                // IsClippedToBounds together with CornerRadius keeps the colored header from
                // drawing past the rounded corners.
                var cardFrame = new Frame
                {
                    Margin = new Thickness(10, 10, 10, 5),
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    HasShadow = false,
                    IsClippedToBounds = true
                };

                var cardGrid = new Grid { Padding = new Thickness(0) };
                // The fixed heights give every card the same 290-unit body: 180 for the dark
                // header and 110 for the details area.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(180) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });

                var headerGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(20, 10, 20, 0),
                    BackgroundColor = (Color)FindResource("p_DarkBlue")
                };
                Grid.SetRow(headerGrid, 0);

                var planGrid = new Grid { Padding = new Thickness(0) };
                Grid.SetRow(planGrid, 0);
                // The star row takes what is left of the header after the 50-unit progress row,
                // the header's 10-unit top padding and the row spacing.
                planGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                planGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                var iconColumn = new ColumnDefinition();
                // The PlanIconToWidth converter computes the icon column's width from Icon, the
                // same value that drives the image's visibility below. The text column takes the
                // remaining width, and the last column is fixed at 40 for the assistance image.
                iconColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("Icon", converter: (IValueConverter)FindResource("PlanIconToWidth")));
                planGrid.ColumnDefinitions.Add(iconColumn);
                planGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                planGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var iconImage = new Image
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(iconImage, 0);
                Grid.SetColumn(iconImage, 0);
                // Both visibility and source are bound to Icon. Visibility goes through a
                // converter, while the source takes Icon directly.
                iconImage.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Icon", converter: (IValueConverter)FindResource("PlanIconToBoolVisibility")));
                iconImage.SetBinding(Image.SourceProperty, new Binding("Icon"));
                planGrid.Children.Add(iconImage);

                var infoStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center
                };
                // No row is set, so the stack sits in the default row 0, beside the icon.
                Grid.SetColumn(infoStack, 1);

                var stateFrame = new Frame
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.Start,
                    IsClippedToBounds = true
                };

                // The status pill is a rounded Frame clipping a gray ContentView. Start alignment
                // on both keeps the pill as wide as its text rather than the whole column.
                var stateView = new ContentView
                {
                    Padding = new Thickness(10, 2, 10, 2),
                    BackgroundColor = (Color)FindResource("p_Gray"),
                    HorizontalOptions = LayoutOptions.Start
                };

                var stateLabel = new Label { HorizontalOptions = LayoutOptions.Start };
                // The StatusChecker converter turns the raw State value into the text shown in the
                // pill.
                stateLabel.SetBinding(Label.TextProperty,
                    new Binding("State", converter: (IValueConverter)FindResource("StatusChecker")));
                stateLabel.TextColor = (Color)FindResource("p_GrayText");

                stateView.Content = stateLabel;
                stateFrame.Content = stateView;
                infoStack.Children.Add(stateFrame);

                // MaxLines is read from the maxLines resource and unboxed to int, so that resource
                // must exist and hold an int, or the cast throws.
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = (int)FindResource("maxLines")
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.TextColor = (Color)FindResource("p_Yellow");
                infoStack.Children.Add(nameLabel);

                var activatedLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                activatedLabel.SetBinding(Label.TextProperty, new Binding("ActivatedSince"));
                activatedLabel.TextColor = (Color)FindResource("p_LightGray");
                infoStack.Children.Add(activatedLabel);

                var cancelledLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                cancelledLabel.SetBinding(Label.TextProperty, new Binding("CancelledSince"));
                cancelledLabel.TextColor = (Color)FindResource("p_LightGray");
                infoStack.Children.Add(cancelledLabel);

                planGrid.Children.Add(infoStack);

                // A fixed local image that shows only while HasAssistances is true. Its 35-unit
                // width fits inside the 40-unit third column.
                var assistanceImage = new Image
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = ImageSource.FromFile("needAssistance.png"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 35
                };
                Grid.SetRow(assistanceImage, 0);
                Grid.SetColumn(assistanceImage, 2);
                assistanceImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAssistances"));
                planGrid.Children.Add(assistanceImage);

                var progressStack = new StackLayout
                {
                    Margin = new Thickness(20, 0, 0, 0),
                    Padding = new Thickness(0)
                };
                // Placing it in row 1 with a span of 3 lets the progress area run under all three
                // columns. Its 20-unit left margin adds to the header's own 20-unit padding.
                Grid.SetRow(progressStack, 1);
                Grid.SetColumnSpan(progressStack, 3);

                var progressBar = new ProgressBar { HorizontalOptions = LayoutOptions.CenterAndExpand };
                // ProgressBar reads Progress as a fraction from 0 to 1, while ProgressString
                // supplies the text under the bar.
                progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("Progress"));
                progressBar.ProgressColor = (Color)FindResource("p_Green");
                progressBar.VerticalOptions = LayoutOptions.Start;
                progressBar.WidthRequest = 400;
                progressStack.Children.Add(progressBar);

                var progressLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                progressLabel.SetBinding(Label.TextProperty, new Binding("ProgressString"));
                progressLabel.TextColor = (Color)FindResource("p_LightGray");
                progressStack.Children.Add(progressLabel);

                planGrid.Children.Add(progressStack);
                headerGrid.Children.Add(planGrid);
                cardGrid.Children.Add(headerGrid);

                // Fills the 110-unit lower row. The 10-unit top and bottom margins leave 90 units
                // for the description, separator and button.
                var detailsGrid = new Grid
                {
                    Margin = new Thickness(20, 10, 20, 10),
                    Padding = new Thickness(0)
                };
                Grid.SetRow(detailsGrid, 1);

                var detailsStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center
                };

                var descriptionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                descriptionLabel.TextColor = (Color)FindResource("p_DarkBlue");
                detailsStack.Children.Add(descriptionLabel);

                var separator = new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 400,
                    Color = (Color)FindResource("p_DarkBlue")
                };
                detailsStack.Children.Add(separator);

                var detailsButton = new Button
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = (Color)FindResource("p_DarkBlue")
                };
                // Binding BindingContext to "." makes it the cell's item itself, so the item can
                // be reached from the sender passed to the page's handler.
                detailsButton.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                // Every built cell subscribes the same page method, so taps from all rows arrive
                // in one place.
                detailsButton.Clicked += root.OnViewDetails_Clicked;
                detailsButton.FontAttributes = FontAttributes.Bold;
                detailsButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                detailsButton.HeightRequest = 35;
                detailsButton.HorizontalOptions = LayoutOptions.End;
                detailsButton.Text = " > ";
                detailsButton.TextColor = (Color)FindResource("p_LightGray");
                detailsButton.VerticalOptions = LayoutOptions.Center;
                detailsButton.WidthRequest = 100;
                detailsStack.Children.Add(detailsButton);

                detailsGrid.Children.Add(detailsStack);
                cardGrid.Children.Add(detailsGrid);

                cardFrame.Content = cardGrid;
                cell.View = cardFrame;
                return cell;
            }

            /// <summary>
            /// Looks up a key first in the owning page's resources, then in the application's. A
            /// page entry therefore shadows an application entry with the same key.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                // Application.Current is checked first because it can be null when no application
                // is set up.
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                // A null result reaches the callers' casts. A cast to IValueConverter passes null
                // on, but unboxing to Color or int throws.
                return null;
            }
        }
    }
}
