/*
 * Builds, in code, the list cell for one plan: a rounded frame around a two-row grid with a dark
 * header (an optional icon, the plan name and an activation switch) and a details area (a
 * description, a divider and an arrow button). All data comes from bindings on the cell's context,
 * reading Icon, Name, State and Description, while the button receives the whole item. Colors,
 * converters and the line limit come from FindResource, which checks the owning page before the
 * application. The root field must be set before LoadDataTemplate runs, because the switch and
 * button handlers are attached through it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Core.Helpers;

namespace zenvevan.Views
{
    public partial class HomePage : global::zenvevan.Views.Base.BaseContentPage
    {
        private sealed partial class PlanCardTemplate
        {
            /// <summary>
            /// Owning page that supplies resources and event handlers. FindResource tolerates null
            /// here, but attaching the handlers dereferences it, so it must be assigned before a
            /// template is loaded.
            /// </summary>
            internal HomePage root;

            /// <summary>
            /// Looks in the page's own dictionary first, so a page-level key shadows an
            /// application-level one with the same name. The fallback uses the indexer, which
            /// throws KeyNotFoundException if the key exists in neither dictionary.
            /// </summary>
            private object FindResource(string key)
            {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Creates a fresh ViewCell and view tree on each call, so every row gets its own
            /// controls and bindings rather than sharing them.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var frame = new Frame
                {
                    Margin = new Thickness(10, 10, 10, 5),
                    Padding = new Thickness(0),
                    CornerRadius = 10f,
                    HasShadow = false,
                    IsClippedToBounds = true
                };

                var cardGrid = new Grid { Padding = new Thickness(0) };
                // The two rows are fixed at 70 and 110, so each card is 180 high whatever its text
                // length. Overflowing text is truncated rather than growing the row.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });

                var headerGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(20, 10, 20, 0)
                };
                Grid.SetRow(headerGrid, 0);
                // Each resource is cast directly, so a resource that is not a Color throws
                // InvalidCastException here.
                headerGrid.BackgroundColor = (Color)FindResource("p_DarkBlue");

                var headerContent = new Grid { Padding = new Thickness(0) };
                Grid.SetRow(headerContent, 0);

                var iconColumn = new ColumnDefinition();
                // The icon column's width is converted from the item's Icon, so it can differ per
                // row. The name column takes the remaining star space, and the switch column sizes
                // to its content.
                iconColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("Icon", converter: (IValueConverter)FindResource("PlanIconToWidth")));
                headerContent.ColumnDefinitions.Add(iconColumn);
                headerContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var iconImage = new Image { HorizontalOptions = LayoutOptions.CenterAndExpand };
                Grid.SetRow(iconImage, 0);
                Grid.SetColumn(iconImage, 0);
                // Visibility is driven by the same Icon value, through a separate converter from
                // the one that sets the column width.
                iconImage.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Icon", converter: (IValueConverter)FindResource("PlanIconToBoolVisibility")));
                iconImage.SetBinding(Image.SourceProperty, new Binding("Icon"));
                iconImage.VerticalOptions = LayoutOptions.CenterAndExpand;
                headerContent.Children.Add(iconImage);

                var nameStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameStack, 1);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // This is an unboxing cast, so the resource must be a boxed int exactly. A double
                // or string stored under maxLines would throw.
                nameLabel.MaxLines = (int)FindResource("maxLines");
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.TextColor = (Color)FindResource("p_Yellow");
                nameStack.Children.Add(nameLabel);
                headerContent.Children.Add(nameStack);

                var activeStack = new StackLayout
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(activeStack, 0);
                Grid.SetColumn(activeStack, 2);

                var activeSwitch = new Switch();
                // State flows into the switch, and the Toggled handler on the page reacts to
                // changes of IsToggled.
                activeSwitch.SetBinding(Switch.IsToggledProperty, new Binding("State"));
                activeSwitch.Toggled += root.ActivePlan_Toggled;
                // The scale is 0.5 on iOS and 1.0 on Android. Any other platform gets
                // default(double), which is 0.
                activeSwitch.Scale = Device.RuntimePlatform == Device.iOS ? 0.5
                    : Device.RuntimePlatform == Device.Android ? 1.0
                    : default(double);
                activeStack.Children.Add(activeSwitch);

                var activateLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // The label text is looked up once, when the template is built, rather than bound.
                // It therefore keeps the value it had at creation.
                activateLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "lblActivate" }).ProvideValue(null);
                activateLabel.TextColor = (Color)FindResource("p_LightGray");
                activateLabel.VerticalTextAlignment = TextAlignment.Center;
                activeStack.Children.Add(activateLabel);
                headerContent.Children.Add(activeStack);

                headerGrid.Children.Add(headerContent);
                cardGrid.Children.Add(headerGrid);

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

                // The description is capped at three lines and tail-truncated, which keeps it
                // inside the fixed 110-high details row.
                var descriptionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                descriptionLabel.TextColor = (Color)FindResource("p_DarkBlue");
                detailsStack.Children.Add(descriptionLabel);

                // The one-pixel line requests a width of 400 and is centered, so on narrower cards
                // it is limited by the available width.
                var divider = new BoxView
                {
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 400d
                };
                divider.Color = (Color)FindResource("p_DarkBlue");
                detailsStack.Children.Add(divider);

                var detailsButton = new Button
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0)
                };
                detailsButton.BackgroundColor = (Color)FindResource("p_DarkBlue");
                // Binding to "." sets the button's context to the plan item itself, so the click
                // handler's sender carries the item whose details to show.
                detailsButton.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                detailsButton.Clicked += root.OnViewDetails_Clicked;
                detailsButton.FontAttributes = FontAttributes.Bold;
                detailsButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                detailsButton.HeightRequest = 35d;
                detailsButton.HorizontalOptions = LayoutOptions.End;
                detailsButton.Text = " > ";
                detailsButton.TextColor = (Color)FindResource("p_LightGray");
                detailsButton.VerticalOptions = LayoutOptions.Center;
                detailsButton.WidthRequest = 100d;
                detailsStack.Children.Add(detailsButton);

                detailsGrid.Children.Add(detailsStack);
                cardGrid.Children.Add(detailsGrid);

                // The nesting is frame, then card grid, with the header in row 0 and the details
                // in row 1. The frame clips to its bounds, so the header's background follows the
                // rounded corners.
                frame.Content = cardGrid;
                cell.View = frame;
                return cell;
            }
        }
    }
}
