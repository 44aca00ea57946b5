/*
 * Builds the cancelled-plans page in code instead of XAML, and sets an ActivePlansViewModel as the
 * binding context that every later binding resolves against. The navigation bar gets a title and a
 * search icon. The body holds a hidden search bar, a start/end date row and a plan list, all
 * stacked over an activity indicator and an error popup that share one grid cell. Controls the
 * page's handlers need are stored in page members, and their events are wired here to page
 * methods. Style values come from application resources, and text comes from translation keys.
 */
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    public partial class CancelledPlanPage : Base.BaseContentPage
    {
        void InitializeComponent ()
        {
            // Each resources[...] lookup below throws if the key is missing, and each cast throws
            // if the stored value has a different type, so construction fails rather than falling
            // back to a default.
            var resources = Application.Current.Resources;

            BackgroundColor = (Color)resources["p_Gray"];
            // This must run before the SetBinding calls below, because bindings made without a
            // source resolve against this context.
            BindingContext = new ActivePlansViewModel();

            // Navigation bar title with search toggle
            var titleGrid = new Grid();
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Column 0 takes whatever width remains and column 1 is fixed at 40, so the 20x20
            // search icon always keeps its slot and a long title is truncated with an ellipsis
            // instead of pushing the icon out.
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)resources["fontTitle"],
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Text = (string)new TranslateExtension { Text = "lblCancelledPlans" }.ProvideValue(null),
                TextColor = (Color)resources["p_DarkBlue"],
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            titleGrid.Children.Add(titleLabel);

            var searchImage = new Image
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = ImageSource.FromFile("search.png"),
                WidthRequest = 20
            };
            var searchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            searchTap.Tapped += OnSearch_Tapped;
            searchImage.GestureRecognizers.Add(searchTap);
            Grid.SetRow(searchImage, 0);
            Grid.SetColumn(searchImage, 1);
            titleGrid.Children.Add(searchImage);

            // The grid replaces the plain title and appears only when the page is hosted inside a
            // NavigationPage.
            NavigationPage.SetTitleView(this, titleGrid);

            // Main content
            var rootGrid = new Grid();

            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            MainContent = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The row is 1-star tall, so the content fills all the height the grid is given.
            Grid.SetRow(MainContent, 0);

            var mainStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(mainStack, 0);

            // The search bar starts hidden, and an invisible child takes no space in the
            // StackLayout, so the date row sits at the top until the bar is shown.
            SearchBar = new SearchBar
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                Placeholder = (string)new TranslateExtension { Text = "sbrPlaceHolder" }.ProvideValue(null)
            };
            // "Commands[Search]" is an indexer path, so the command is looked up by the key Search
            // on the view model's Commands member. Filter is two-way, so typed text flows back
            // into the view model.
            SearchBar.SetBinding(SearchBar.SearchCommandProperty, "Commands[Search]");
            SearchBar.SetBinding(SearchBar.TextProperty, "Filter", BindingMode.TwoWay);
            mainStack.Children.Add(SearchBar);

            var dateStack = new StackLayout
            {
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var dateGrid = new Grid
            {
                Margin = new Thickness(20, 10, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            // The two star columns split the remaining width equally around the fixed 40-unit "to"
            // column. For example, a 360-wide grid minus its 20+20 margins leaves 320; subtracting
            // 40 leaves 280, so each picker column is 140.
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            startDate = new DatePicker
            {
                Format = (string)resources["formatDate"],
                HorizontalOptions = LayoutOptions.Center
            };
            // The start and end pickers each report to their own handler, so a change to either
            // date is handled separately.
            startDate.DateSelected += StartDate_DateSelected;
            Grid.SetColumn(startDate, 0);
            dateGrid.Children.Add(startDate);

            var toLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                Text = (string)new TranslateExtension { Text = "lblTo" }.ProvideValue(null),
                TextColor = (Color)resources["p_DarkBlue"],
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(toLabel, 1);
            dateGrid.Children.Add(toLabel);

            endDate = new DatePicker
            {
                Format = (string)resources["formatDate"],
                HorizontalOptions = LayoutOptions.Center
            };
            endDate.DateSelected += EndDate_DateSelected;
            Grid.SetColumn(endDate, 2);
            dateGrid.Children.Add(endDate);

            dateStack.Children.Add(dateGrid);
            mainStack.Children.Add(dateStack);

            ListPlans = new ListView
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)resources["p_Gray"],
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            ListPlans.ItemSelected += ListPlans_ItemSelected;
            ListPlans.SetBinding(ListView.ItemsSourceProperty, "PlanToShow");
            // DataTemplate receives the LoadDataTemplate method itself, not its result, and calls
            // it to build each cell. The template gets this page through root.
            ListPlans.ItemTemplate = new DataTemplate(new CancelledPlanCellTemplate { root = this }.LoadDataTemplate);
            mainStack.Children.Add(ListPlans);

            MainContent.Content = mainStack;
            contentGrid.Children.Add(MainContent);
            rootGrid.Children.Add(contentGrid);

            // IsRunning is not set, so the indicator stays at its default (not running) until
            // something turns it on.
            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = (Color)resources["p_DarkBlue"]
            };
            // The content, the indicator and the popup are all added with no row or column, so
            // they overlap in the single cell. Later children draw on top, which puts the popup
            // above the indicator and the list.
            rootGrid.Children.Add(activityIndicator);

            // Error popup
            PopupError = new ContentView
            {
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.FromHex("#C0808080"),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(PopupError, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(PopupError, AbsoluteLayoutFlags.All);

            var popupStack = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var popupGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White
            };
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            // Fixed rows of 110 + 40 + 50 plus the 20 bottom padding make the card 220 tall. The
            // first row leaves 10 units beyond the 100-unit image.
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var iconStack = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)resources["p_Yellow"]
            };
            Grid.SetRow(iconStack, 0);
            iconStack.Children.Add(new Image
            {
                HeightRequest = 100,
                Source = ImageSource.FromFile("assistance.png"),
                WidthRequest = 100
            });
            popupGrid.Children.Add(iconStack);

            var messageStack = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(messageStack, 1);

            // The label is stored in a page member so the generic text set here can be replaced
            // with a specific message.
            lblErrorMessage = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = (string)new TranslateExtension { Text = "MessageGenericError" }.ProvideValue(null)
            };
            messageStack.Children.Add(lblErrorMessage);
            popupGrid.Children.Add(messageStack);

            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 2);
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            var closeButton = new Button
            {
                BackgroundColor = (Color)resources["p_DarkBlue"],
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Text = (string)new TranslateExtension { Text = "btnClose" }.ProvideValue(null),
                TextColor = Color.White,
                WidthRequest = 120
            };
            // This handler is the popup's only exit control.
            closeButton.Clicked += OnErrorClose_Clicked;
            Grid.SetRow(closeButton, 0);
            buttonGrid.Children.Add(closeButton);
            popupGrid.Children.Add(buttonGrid);

            popupStack.Children.Add(popupGrid);
            PopupError.Content = popupStack;
            rootGrid.Children.Add(PopupError);

            // Assigning Content last shows the page only once the whole tree and all its bindings
            // have been built.
            Content = rootGrid;
        }
    }
}
