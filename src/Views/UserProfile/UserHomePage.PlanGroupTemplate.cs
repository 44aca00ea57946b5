/*
 * Builds the data template for the group headers of an expandable list: each header is a card with
 * rounded top corners holding a one-row grid with an optional plan icon, the plan name and an
 * expand indicator, all bound to the Plan property of the group's binding context. Colours and
 * value converters come from FindResource, which checks the page's resources before the
 * application's. The template factory runs once per created group view, so every header gets its
 * own controls and its own resource lookups.
 */
using zenvevan.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using XFExpandableListView.Cells;


namespace zenvevan.Views.UserProfile
{
    public partial class UserHomePage : BaseContentPage
    {
        private DataTemplate CreatePlanGroupTemplate()
        {
            // The lambda is the template's factory, so all the controls below are built anew for
            // each group view.
            return new DataTemplate(() =>
            {
                var groupView = new ExpandableGroupView();
                // Gives each group view its own name scope instead of sharing the page's.
                NameScope.SetNameScope(groupView, new NameScope());

                var card = new PancakeView
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    CornerRadius = new CornerRadius(15, 15, 0, 0)
                };

                var outerGrid = new Grid
                {
                    Padding = new Thickness(0, 15, 0, 0),
                    BackgroundColor = (Color)FindResource("p_DarkBlue")
                };

                var headerGrid = new Grid
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    BackgroundColor = (Color)FindResource("p_DarkBlue"),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // One 40-unit row, the same height as the plan icon.
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                var iconColumn = new ColumnDefinition();
                // The first column's width comes from Plan.Icon through a converter, the name
                // column takes the remaining space and the last column is fixed at 50.
                iconColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("Plan.Icon", converter: (IValueConverter)FindResource("PlanIconToWidth")));
                headerGrid.ColumnDefinitions.Add(iconColumn);
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var planIcon = new Image
                {
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(planIcon, 0);
                Grid.SetColumn(planIcon, 0);
                // Visibility and source both come from Plan.Icon: one through a converter, the
                // other bound directly.
                planIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Plan.Icon", converter: (IValueConverter)FindResource("PlanIconToBoolVisibility")));
                planIcon.SetBinding(Image.SourceProperty, new Binding("Plan.Icon"));
                headerGrid.Children.Add(planIcon);

                var planName = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("p_Yellow"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(planName, 0);
                Grid.SetColumn(planName, 1);
                planName.SetBinding(Label.TextProperty, new Binding("Plan.Name"));
                headerGrid.Children.Add(planName);

                var expandIcon = new Image
                {
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };
                Grid.SetRow(expandIcon, 0);
                Grid.SetColumn(expandIcon, 2);
                // The converter turns the Plan.IsExpanded value into the image shown.
                expandIcon.SetBinding(Image.SourceProperty,
                    new Binding("Plan.IsExpanded", converter: (IValueConverter)FindResource("VisiblePanelChecker")));
                headerGrid.Children.Add(expandIcon);

                // Nesting is group view, card, outer grid, header grid.
                outerGrid.Children.Add(headerGrid);
                card.Content = outerGrid;
                groupView.Content = card;
                return groupView;
            });
        }

        private object FindResource(string key)
        {
            // Page-level entries override application entries with the same key; a key missing
            // from both makes the application dictionary's indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
