/*
 * Builds the history page in code, binding its search bar, group picker and list to a new
 * LogHistoryViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.Views.Base;

namespace zenvevan.Views.Tasks.Active
{
    public partial class HistoryTaskPage : BaseContentPage
    {
        private void InitializeComponent()
        {
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
            T Resource<T>(string key) => (T)Application.Current.Resources[key];

            BindingContext = new LogHistoryViewModel();

            // Title bar
            var titleGrid = new Grid();
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Resource<double>("fontTitle"),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Text = Translate("lblTaskHistoryTitle"),
                TextColor = Resource<Color>("p_DarkBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            titleGrid.Children.Add(titleLabel);

            var searchImage = new Image
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = "search.png",
                WidthRequest = 20
            };
            Grid.SetRow(searchImage, 0);
            Grid.SetColumn(searchImage, 1);
            var searchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            searchTap.Tapped += OnSearch_Tapped;
            searchImage.GestureRecognizers.Add(searchTap);
            titleGrid.Children.Add(searchImage);

            NavigationPage.SetTitleView(this, titleGrid);

            // Page content
            var rootGrid = new Grid();

            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            MainContent = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(MainContent, 0);

            var mainStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(mainStack, 0);

            SearchBar = new SearchBar
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                Placeholder = Translate("sbrPlaceHolder")
            };
            SearchBar.SetBinding(SearchBar.SearchCommandProperty, new Binding("Commands[Search]"));
            SearchBar.SetBinding(SearchBar.TextProperty, new Binding("Filter", BindingMode.TwoWay));
            mainStack.Children.Add(SearchBar);

            var headerStack = new StackLayout
            {
                BackgroundColor = Resource<Color>("p_DarkBlue"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var dateStack = new StackLayout();

            var dateGrid = new Grid
            {
                Margin = new Thickness(10),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,*,*"),
                ColumnSpacing = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto")
            };

            var previousDayButton = new Button
            {
                BackgroundColor = Color.White,
                CornerRadius = 10,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Translate("btnPreviousDay"),
                TextColor = Color.Black
            };
            Grid.SetRow(previousDayButton, 0);
            Grid.SetColumn(previousDayButton, 0);
            previousDayButton.Clicked += btnPreviousDay;
            dateGrid.Children.Add(previousDayButton);

            datePiker = new DatePicker
            {
                BackgroundColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DatePicker)),
                Format = "MMM dd, yyyy",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };
            Grid.SetRow(datePiker, 0);
            Grid.SetColumn(datePiker, 1);
            datePiker.DateSelected += DatePiker_DateSelected;
            dateGrid.Children.Add(datePiker);

            var nextDayButton = new Button
            {
                BackgroundColor = Color.White,
                CornerRadius = 10,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Translate("btnNextDay"),
                TextColor = Color.Black
            };
            Grid.SetRow(nextDayButton, 0);
            Grid.SetColumn(nextDayButton, 2);
            nextDayButton.Clicked += btnNextDay;
            dateGrid.Children.Add(nextDayButton);

            dateStack.Children.Add(dateGrid);

            var projectStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            imgIconPlan = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20
            };
            projectStack.Children.Add(imgIconPlan);

            var projectLabel = new Label
            {
                FontSize = Resource<double>("fontSmallMedium"),
                Text = Translate("lblProject"),
                TextColor = Color.White
            };
            projectStack.Children.Add(projectLabel);

            dateStack.Children.Add(projectStack);

            lblPlanName = new Label
            {
                Margin = new Thickness(20, 0, 20, 0),
                FontSize = Resource<double>("fontSmallMedium"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = Resource<int>("maxLines"),
                TextColor = Color.White
            };
            dateStack.Children.Add(lblPlanName);

            headerStack.Children.Add(dateStack);

            GroupList = new Picker
            {
                Title = Translate("pkrGroupList"),
                ItemDisplayBinding = new Binding("GroupName")
            };
            GroupList.SetBinding(Picker.ItemsSourceProperty, new Binding("Groups"));
            GroupList.SelectedIndexChanged += GroupList_SelectedIndexChanged;
            GroupList.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedGroup"));
            GroupList.TextColor = Resource<Color>("p_Yellow");
            GroupList.TitleColor = Resource<Color>("p_LightGray");
            headerStack.Children.Add(GroupList);

            mainStack.Children.Add(headerStack);

            ListHistory = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Margin = new Thickness(0, 20, 0, 0),
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true
            };
            ListHistory.ItemSelected += ListHistory_ItemSelected;
            ListHistory.SetBinding(ListView.ItemsSourceProperty, new Binding("HistoryToShow"));
            ListHistory.SeparatorVisibility = SeparatorVisibility.None;
            ListHistory.ItemTemplate = new DataTemplate(new HistoryItemTemplate { root = this }.LoadDataTemplate);
            mainStack.Children.Add(ListHistory);

            MainContent.Content = mainStack;
            contentGrid.Children.Add(MainContent);

            // Bottom tab bar
            var tabGrid = new Grid
            {
                Padding = new Thickness(0, 5, 0, 15),
                BackgroundColor = Resource<Color>("p_Blue"),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(tabGrid, 1);
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var chatStack = new StackLayout
            {
                Margin = new Thickness(-20, -10, -20, -17),
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(chatStack, 0);
            var chatTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            chatTap.Tapped += ViewChat_Tapped;
            chatStack.GestureRecognizers.Add(chatTap);

            tab_chat = new Image
            {
                Margin = new Thickness(0, 0, 0, -2),
                HeightRequest = 22,
                IsVisible = true,
                Opacity = Resource<double>("opacityIcon"),
                Source = "chat_white.png",
                WidthRequest = 22
            };
            chatStack.Children.Add(tab_chat);

            var chatLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = Resource<double>("fontMicro"),
                Text = Translate("lblChat"),
                TextColor = Resource<Color>("p_LightGray")
            };
            chatStack.Children.Add(chatLabel);
            tabGrid.Children.Add(chatStack);

            var taskStack = new StackLayout
            {
                Margin = new Thickness(-20, -10, -20, -17),
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(taskStack, 1);
            var taskTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            taskTap.Tapped += Task_Tapped;
            taskStack.GestureRecognizers.Add(taskTap);

            tab_task = new Image
            {
                Margin = new Thickness(0, 0, 0, -2),
                HeightRequest = 22,
                Opacity = Resource<double>("opacityIcon"),
                Source = "task_white.png",
                WidthRequest = 22
            };
            taskStack.Children.Add(tab_task);

            var taskLabel = new Label
            {
                FontSize = Resource<double>("fontMicro"),
                Text = Translate("lblTask"),
                TextColor = Resource<Color>("p_LightGray")
            };
            taskStack.Children.Add(taskLabel);
            tabGrid.Children.Add(taskStack);

            var historyStack = new StackLayout
            {
                Margin = new Thickness(-20, -10, -20, -17),
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(historyStack, 2);

            tab_history_task = new Image
            {
                Margin = new Thickness(0, 0, 0, -2),
                HeightRequest = 22,
                Source = "history_yellow.png",
                WidthRequest = 22
            };
            historyStack.Children.Add(tab_history_task);

            var historyLabel = new Label
            {
                FontSize = Resource<double>("fontMicro"),
                Text = Translate("lblHistory"),
                TextColor = Resource<Color>("p_Yellow")
            };
            historyStack.Children.Add(historyLabel);
            tabGrid.Children.Add(historyStack);

            contentGrid.Children.Add(tabGrid);
            rootGrid.Children.Add(contentGrid);

            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Resource<Color>("p_DarkBlue")
            };
            rootGrid.Children.Add(activityIndicator);

            Content = rootGrid;
        }
    }
}
