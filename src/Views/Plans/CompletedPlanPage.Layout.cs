/*
 * Builds the page in code: a title bar with a search icon, a hidden search bar, date-range pickers
 * and a plan list bound to the view model, footer tabs, a loading spinner and a hidden error
 * overlay, with key controls kept in fields for the event handlers.
 */
using zenvevan.Views.Base;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    public partial class CompletedPlanPage : BaseContentPage
    {
        private ContentView MainContent;
        private SearchBar SearchBar;
        private DatePicker startDate;
        private DatePicker endDate;
        private ListView ListPlans;
        private Image tab_plans;
        private Image tab_active_plans;
        private Image tab_completed_plans;
        private ActivityIndicator activityIndicator;
        private ContentView PopupError;
        private Label lblErrorMessage;

        private static string Translate(string key)
        {
            // Runs the markup extension directly with no service provider, so keys resolve outside
            // XAML.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            this.BackgroundColor = (Color)Application.Current.Resources["p_Blue"];
            this.BindingContext = new ActivePlansViewModel();

            Grid titleView = new Grid();

            RowDefinition rowdef0 = new RowDefinition();
            rowdef0.Height = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            titleView.RowDefinitions.Add(rowdef0);

            ColumnDefinition colDef0 = new ColumnDefinition();
            colDef0.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            titleView.ColumnDefinitions.Add(colDef0);

            ColumnDefinition colDef1 = new ColumnDefinition();
            colDef1.Width = new GridLengthTypeConverter().ConvertFromInvariantString("40") as GridLength? ?? new GridLength();
            titleView.ColumnDefinitions.Add(colDef1);


            Label lblTopTitle = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)Application.Current.Resources["fontTitle"],
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            lblTopTitle.Text = Translate("lblCompletedPlans");

            lblTopTitle.TextColor = (Color)Application.Current.Resources["p_DarkBlue"];
            lblTopTitle.VerticalTextAlignment = TextAlignment.Center;

            titleView.Children.Add(lblTopTitle, 0, 0);

            Image menu = new Image
            {
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = "search.png",
                WidthRequest = 20
            };

            var menuTap = new TapGestureRecognizer();
            menuTap.NumberOfTapsRequired = 1;
            menuTap.Tapped += this.OnSearch_Tapped;
            menu.GestureRecognizers.Add(menuTap);

            titleView.Children.Add(menu, 1, 0);

            this.SetValue(NavigationPage.TitleViewProperty, titleView);


            Grid grdMainContent = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["p_Gray"],
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Grid grdContent = new Grid();

            RowDefinition rowSearchFilters = new RowDefinition();
            rowSearchFilters.Height = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            grdContent.RowDefinitions.Add(rowSearchFilters);

            RowDefinition rowPlanContent = new RowDefinition();
            rowPlanContent.Height = new GridLengthTypeConverter().ConvertFromInvariantString("auto") as GridLength? ?? new GridLength();
            grdContent.RowDefinitions.Add(rowPlanContent);

            ContentView mainContent = new ContentView();
            mainContent.SetValue(Grid.RowProperty, 0);
            mainContent.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            mainContent.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
            MainContent = mainContent;

            StackLayout stkMainContent = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            SearchBar sbrSearch = new SearchBar();

            sbrSearch.HorizontalOptions = LayoutOptions.StartAndExpand;
            sbrSearch.IsVisible = false;
            sbrSearch.Placeholder = Translate("sbrPlaceHolder");
            sbrSearch.SetBinding(SearchBar.SearchCommandProperty, "Commands[Search]");
            sbrSearch.SetBinding(SearchBar.TextProperty, new Binding { Path = "Filter", Mode = BindingMode.TwoWay });
            SearchBar = sbrSearch;
            stkMainContent.Children.Add(sbrSearch);

            StackLayout stlFiltersColumn = new StackLayout();
            stlFiltersColumn.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlFiltersColumn.Orientation = StackOrientation.Horizontal;

            Grid grdStartDate = new Grid();
            grdStartDate.HorizontalOptions = LayoutOptions.FillAndExpand;
            grdStartDate.Margin = Device.RuntimePlatform == Device.iOS
                ? new Thickness(20, 10, 20, 0)
                : Device.RuntimePlatform == Device.Android ? new Thickness(20, 0, 20, 0) : default(Thickness);

            ColumnDefinition cdStartDateLeft = new ColumnDefinition();
            cdStartDateLeft.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            grdStartDate.ColumnDefinitions.Add(cdStartDateLeft);

            ColumnDefinition cdStartDateCenter = new ColumnDefinition();
            cdStartDateCenter.Width = new GridLengthTypeConverter().ConvertFromInvariantString("40") as GridLength? ?? new GridLength();
            grdStartDate.ColumnDefinitions.Add(cdStartDateCenter);

            ColumnDefinition cdStartDateRight = new ColumnDefinition();
            cdStartDateRight.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            grdStartDate.ColumnDefinitions.Add(cdStartDateRight);

            RowDefinition rwStartDateBottom = new RowDefinition();
            rwStartDateBottom.Height = new GridLengthTypeConverter().ConvertFromInvariantString("Auto") as GridLength? ?? new GridLength();
            grdStartDate.RowDefinitions.Add(rwStartDateBottom);

            DatePicker startDate = new DatePicker();
            startDate.SetValue(Grid.ColumnProperty, 0);
            startDate.DateSelected += this.StartDate_DateSelected;
            startDate.Format = (string)Application.Current.Resources["formatDate"];
            startDate.HorizontalOptions = LayoutOptions.Center;
            this.startDate = startDate;
            grdStartDate.Children.Add(startDate);

            Label lblTo = new Label();
            lblTo.SetValue(Grid.ColumnProperty, 1);
            lblTo.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            lblTo.HorizontalOptions = LayoutOptions.Center;
            lblTo.Text = Translate("lblTo");
            lblTo.TextColor = (Color)Application.Current.Resources["p_DarkBlue"];
            lblTo.VerticalOptions = LayoutOptions.Center;
            grdStartDate.Children.Add(lblTo);

            DatePicker endDate = new DatePicker();
            endDate.SetValue(Grid.ColumnProperty, 2);
            endDate.DateSelected += this.EndDate_DateSelected;
            endDate.Format = (string)Application.Current.Resources["formatDate"];
            endDate.HorizontalOptions = LayoutOptions.Center;
            this.endDate = endDate;
            grdStartDate.Children.Add(endDate);

            stlFiltersColumn.Children.Add(grdStartDate);
            stkMainContent.Children.Add(stlFiltersColumn);

            ListView lvwPlans = new ListView();
            lvwPlans.Margin = new Thickness(0, 0, 0, 0);
            lvwPlans.BackgroundColor = (Color)Application.Current.Resources["p_Gray"];
            lvwPlans.HasUnevenRows = true;
            lvwPlans.IsPullToRefreshEnabled = true;
            lvwPlans.ItemSelected += this.ListPlans_ItemSelected;
            lvwPlans.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding { Path = "PlanToShow" });
            lvwPlans.SeparatorVisibility = SeparatorVisibility.None;
            lvwPlans.VerticalOptions = LayoutOptions.FillAndExpand;
            lvwPlans.ItemTemplate = new DataTemplate(() =>
            {
                Grid grdItem = new Grid();
                grdItem.VerticalOptions = LayoutOptions.EndAndExpand;
                grdItem.BackgroundColor = (Color)Application.Current.Resources["p_Blue"];
                grdItem.RowSpacing = 0;
                grdItem.ColumnSpacing = 0;
                grdItem.Padding = (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                    ? new Thickness(0, 5, 0, 15)
                    : default(Thickness);

                ColumnDefinition cdCount = new ColumnDefinition();
                cdCount.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
                grdItem.ColumnDefinitions.Add(cdCount);

                ColumnDefinition cdCenter = new ColumnDefinition();
                cdCenter.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
                grdItem.ColumnDefinitions.Add(cdCenter);

                ColumnDefinition cdView = new ColumnDefinition();
                cdView.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
                grdItem.ColumnDefinitions.Add(cdView);

                StackLayout stkContainerView = new StackLayout();
                stkContainerView.SetValue(Grid.ColumnProperty, 0);
                stkContainerView.Margin = new Thickness(-20, -10, -20, -17);
                stkContainerView.Padding = new Thickness(20);
                stkContainerView.HorizontalOptions = LayoutOptions.Center;
                stkContainerView.Orientation = StackOrientation.Horizontal;

                var gestureViewPlans = new TapGestureRecognizer();
                gestureViewPlans.NumberOfTapsRequired = 1;
                gestureViewPlans.Tapped += this.ViewPlans_Tapped;
                stkContainerView.GestureRecognizers.Add(gestureViewPlans);

                Image imgViewPlans = new Image();
                imgViewPlans.Margin = new Thickness(0, 0, 0, -2);
                imgViewPlans.HeightRequest = 22;
                imgViewPlans.Opacity = (double)Application.Current.Resources["opacityIcon"];
                imgViewPlans.IsVisible = true;
                imgViewPlans.Source = "folder_white.png";
                imgViewPlans.WidthRequest = 22;
                stkContainerView.Children.Add(imgViewPlans);

                Label lblViewTotalPlans = new Label();
                lblViewTotalPlans.Margin = new Thickness(0);
                lblViewTotalPlans.FontAttributes = FontAttributes.Bold;
                lblViewTotalPlans.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                lblViewTotalPlans.Text = Translate("lblPlans");
                lblViewTotalPlans.TextColor = (Color)Application.Current.Resources["p_LightGray"];
                stkContainerView.Children.Add(lblViewTotalPlans);

                grdItem.Children.Add(stkContainerView);

                StackLayout stkContainerActivePlans = new StackLayout();
                stkContainerActivePlans.SetValue(Grid.ColumnProperty, 1);
                stkContainerActivePlans.Margin = new Thickness(-20, -10, -20, -17);
                stkContainerActivePlans.Padding = new Thickness(20);
                stkContainerActivePlans.HorizontalOptions = LayoutOptions.Center;
                stkContainerActivePlans.Orientation = StackOrientation.Horizontal;

                var gestureActivePlans = new TapGestureRecognizer();
                gestureActivePlans.NumberOfTapsRequired = 1;
                gestureActivePlans.Tapped += this.ViewActivePlans_Tapped;
                stkContainerActivePlans.GestureRecognizers.Add(gestureActivePlans);

                Image imgActivePlans = new Image();
                imgActivePlans.Margin = new Thickness(0, 0, 0, -2);
                imgActivePlans.HeightRequest = 22;
                imgActivePlans.Opacity = (double)Application.Current.Resources["opacityIcon"];
                imgActivePlans.Source = "folder_white.png";
                imgActivePlans.WidthRequest = 22;
                stkContainerActivePlans.Children.Add(imgActivePlans);

                Label lblActivePlansTotal = new Label();
                lblActivePlansTotal.FontAttributes = FontAttributes.Bold;
                lblActivePlansTotal.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                lblActivePlansTotal.Text = Translate("lblActivePlans");
                lblActivePlansTotal.TextColor = (Color)Application.Current.Resources["p_LightGray"];
                stkContainerActivePlans.Children.Add(lblActivePlansTotal);

                grdItem.Children.Add(stkContainerActivePlans);

                StackLayout stkContainerCompletedPlans = new StackLayout();
                stkContainerCompletedPlans.SetValue(Grid.ColumnProperty, 2);
                stkContainerCompletedPlans.Margin = new Thickness(-20, -10, -20, -17);
                stkContainerCompletedPlans.Padding = new Thickness(20);
                stkContainerCompletedPlans.HorizontalOptions = LayoutOptions.Center;
                stkContainerCompletedPlans.Orientation = StackOrientation.Horizontal;

                Image img_folder = new Image();
                img_folder.Margin = new Thickness(0, 0, 0, -2);
                img_folder.HeightRequest = 22;
                img_folder.Source = "folder_open_yellow.png";
                img_folder.WidthRequest = 22;
                stkContainerCompletedPlans.Children.Add(img_folder);

                Label lblCompletedTotalPlans = new Label();
                lblCompletedTotalPlans.FontAttributes = FontAttributes.Bold;
                lblCompletedTotalPlans.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                lblCompletedTotalPlans.Text = Translate("lblCompletedPlans");
                lblCompletedTotalPlans.TextColor = (Color)Application.Current.Resources["p_Yellow"];
                stkContainerCompletedPlans.Children.Add(lblCompletedTotalPlans);

                grdItem.Children.Add(stkContainerCompletedPlans);

                return new ViewCell { View = grdItem };
            });
            ListPlans = lvwPlans;

            stkMainContent.Children.Add(lvwPlans);

            mainContent.Content = stkMainContent;

            grdContent.Children.Add(mainContent);

            Grid grdFooterTabs = new Grid();
            grdFooterTabs.SetValue(Grid.RowProperty, 1);
            grdFooterTabs.Padding = new Thickness(0, 5, 0, 15);
            grdFooterTabs.BackgroundColor = (Color)Application.Current.Resources["p_Blue"];
            grdFooterTabs.ColumnSpacing = 0;
            grdFooterTabs.RowSpacing = 0;
            grdFooterTabs.VerticalOptions = LayoutOptions.EndAndExpand;


            ColumnDefinition footerTabColumn0 = new ColumnDefinition();
            footerTabColumn0.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            grdFooterTabs.ColumnDefinitions.Add(footerTabColumn0);

            ColumnDefinition footerTabColumn1 = new ColumnDefinition();
            footerTabColumn1.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            grdFooterTabs.ColumnDefinitions.Add(footerTabColumn1);

            ColumnDefinition footerTabColumn2 = new ColumnDefinition();
            footerTabColumn2.Width = new GridLengthTypeConverter().ConvertFromInvariantString("*") as GridLength? ?? new GridLength();
            grdFooterTabs.ColumnDefinitions.Add(footerTabColumn2);

            var gridGestureView = new TapGestureRecognizer();
            gridGestureView.NumberOfTapsRequired = 1;
            gridGestureView.Tapped += this.ViewPlans_Tapped;

            StackLayout stkContainerTabsView = new StackLayout();
            stkContainerTabsView.SetValue(Grid.ColumnProperty, 0);
            stkContainerTabsView.Margin = new Thickness(-20, -10, -20, -17);
            stkContainerTabsView.Padding = new Thickness(20);
            stkContainerTabsView.HorizontalOptions = LayoutOptions.Center;
            stkContainerTabsView.Orientation = StackOrientation.Vertical;
            stkContainerTabsView.GestureRecognizers.Add(gridGestureView);

            Image tab_plans = new Image();
            tab_plans.Margin = new Thickness(0, 0, 0, -2);
            tab_plans.HeightRequest = 22;
            tab_plans.IsVisible = true;
            tab_plans.Opacity = (double)Application.Current.Resources["opacityIcon"];
            tab_plans.Source = "folder_white.png";
            tab_plans.WidthRequest = 22;
            this.tab_plans = tab_plans;
            stkContainerTabsView.Children.Add(tab_plans);
            
            Label lblTotalPlans = new Label();
            lblTotalPlans.Margin = new Thickness(0);
            lblTotalPlans.FontAttributes = FontAttributes.Bold;
            lblTotalPlans.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            lblTotalPlans.Text = Translate("lblPlans");
            lblTotalPlans.TextColor = (Color)Application.Current.Resources["p_LightGray"];
            stkContainerTabsView.Children.Add(lblTotalPlans);

            grdFooterTabs.Children.Add(stkContainerTabsView);
            
            var gridGestureActivePlan = new TapGestureRecognizer();
            gridGestureActivePlan.NumberOfTapsRequired = 1;
            gridGestureActivePlan.Tapped += this.ViewActivePlans_Tapped;

            StackLayout stkContainerTabsActivePlans = new StackLayout();
            stkContainerTabsActivePlans.SetValue(Grid.ColumnProperty, 1);
            stkContainerTabsActivePlans.Margin = new Thickness(-20, -10, -20, -17);
            stkContainerTabsActivePlans.Padding = new Thickness(20);
            stkContainerTabsActivePlans.HorizontalOptions = LayoutOptions.Center;
            stkContainerTabsActivePlans.Orientation = StackOrientation.Vertical;
            stkContainerTabsActivePlans.GestureRecognizers.Add(gridGestureActivePlan);

            Image tab_active_plans = new Image();
            tab_active_plans.Margin = new Thickness(0, 0, 0, -2);
            tab_active_plans.HeightRequest = 22;
            tab_active_plans.Opacity = (double)Application.Current.Resources["opacityIcon"];
            tab_active_plans.Source = "folder_white.png";
            tab_active_plans.WidthRequest = 22;
            this.tab_active_plans = tab_active_plans;
            stkContainerTabsActivePlans.Children.Add(tab_active_plans);

            Label lblActivePlans = new Label();
            lblActivePlans.FontAttributes = FontAttributes.Bold;
            lblActivePlans.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            lblActivePlans.Text = Translate("lblActivePlans");
            lblActivePlans.TextColor = (Color)Application.Current.Resources["p_LightGray"];
            stkContainerTabsActivePlans.Children.Add(lblActivePlans);

            grdFooterTabs.Children.Add(stkContainerTabsActivePlans);
            
            StackLayout stkContainerTabsCompletedPlans = new StackLayout();
            stkContainerTabsCompletedPlans.SetValue(Grid.ColumnProperty, 2);
            stkContainerTabsCompletedPlans.Margin = new Thickness(-20, -10, -20, -17);
            stkContainerTabsCompletedPlans.Padding = new Thickness(20);
            stkContainerTabsCompletedPlans.HorizontalOptions = LayoutOptions.Center;
            stkContainerTabsCompletedPlans.Orientation = StackOrientation.Vertical;

            Image tab_completed_plans = new Image();
            tab_completed_plans.Margin = new Thickness(0, 0, 0, -2);
            tab_completed_plans.HeightRequest = 22;
            tab_completed_plans.Source = "folder_open_yellow.png";
            tab_completed_plans.WidthRequest = 22;
            this.tab_completed_plans = tab_completed_plans;
            stkContainerTabsCompletedPlans.Children.Add(tab_completed_plans);

            Label lblCompletedPlans = new Label();
            lblCompletedPlans.FontAttributes = FontAttributes.Bold;
            lblCompletedPlans.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            lblCompletedPlans.Text = Translate("lblCompletedPlans");
            lblCompletedPlans.TextColor = (Color)Application.Current.Resources["p_Yellow"];
            stkContainerTabsCompletedPlans.Children.Add(lblCompletedPlans);

            grdFooterTabs.Children.Add(stkContainerTabsCompletedPlans);

            grdContent.Children.Add(grdFooterTabs);

            grdMainContent.Children.Add(grdContent);

            ActivityIndicator loadIndicator = new ActivityIndicator();
            loadIndicator.HorizontalOptions = LayoutOptions.Center;
            loadIndicator.VerticalOptions = LayoutOptions.Center;
            loadIndicator.Color = (Color)Application.Current.Resources["p_DarkBlue"];
            activityIndicator = loadIndicator;
            grdMainContent.Children.Add(loadIndicator);

            ContentView vwLayoutPopup = new ContentView();
            vwLayoutPopup.Padding = new Thickness(10, 0);
            AbsoluteLayout.SetLayoutBounds(vwLayoutPopup, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(vwLayoutPopup, AbsoluteLayoutFlags.All);
            vwLayoutPopup.BackgroundColor = Color.FromRgba(128, 128, 128, 192);
            vwLayoutPopup.IsVisible = false;
            PopupError = vwLayoutPopup;

            StackLayout stkPopupError = new StackLayout();
            stkPopupError.Padding = new Thickness(0);
            stkPopupError.HorizontalOptions = LayoutOptions.Center;
            stkPopupError.VerticalOptions = LayoutOptions.Center;

            Grid grdPopupError = new Grid();
            grdPopupError.Padding = new Thickness(0, 0, 0, 20);
            grdPopupError.BackgroundColor = Color.White;

            RowDefinition rdTopError = new RowDefinition();
            rdTopError.Height = new GridLengthTypeConverter().ConvertFromInvariantString("110") as GridLength? ?? new GridLength();
            grdPopupError.RowDefinitions.Add(rdTopError);

            RowDefinition rdBottomError = new RowDefinition();
            rdBottomError.Height = new GridLengthTypeConverter().ConvertFromInvariantString("40") as GridLength? ?? new GridLength();
            grdPopupError.RowDefinitions.Add(rdBottomError);

            RowDefinition rdCenterError = new RowDefinition();
            rdCenterError.Height = new GridLengthTypeConverter().ConvertFromInvariantString("50") as GridLength? ?? new GridLength();
            grdPopupError.RowDefinitions.Add(rdCenterError);

            StackLayout stkContainerImageError = new StackLayout();
            stkContainerImageError.SetValue(Grid.RowProperty, 0);
            stkContainerImageError.Padding = new Thickness(0);
            stkContainerImageError.BackgroundColor = (Color)Application.Current.Resources["p_Yellow"];

            Image imgError = new Image();
            imgError.HeightRequest = 100;
            imgError.Source = "assistance.png";
            imgError.WidthRequest = 100;
            stkContainerImageError.Children.Add(imgError);

            grdPopupError.Children.Add(stkContainerImageError);
            
            StackLayout stkContainerError = new StackLayout();
            stkContainerError.SetValue(Grid.RowProperty, 1);
            stkContainerError.Padding = new Thickness(0);
            stkContainerError.BackgroundColor = Color.White;
            stkContainerError.HorizontalOptions = LayoutOptions.Center;
            stkContainerError.Orientation = StackOrientation.Vertical;

            Label lblErrorMessage = new Label();
            lblErrorMessage.FontAttributes = FontAttributes.Bold;
            lblErrorMessage.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            lblErrorMessage.HorizontalOptions = LayoutOptions.Center;
            lblErrorMessage.HorizontalTextAlignment = TextAlignment.Center;
            lblErrorMessage.Text = Translate("MessageGenericError");
            this.lblErrorMessage = lblErrorMessage;

            stkContainerError.Children.Add(lblErrorMessage);

            grdPopupError.Children.Add(stkContainerError);

            Grid grdErrorClose = new Grid();
            grdErrorClose.SetValue(Grid.RowProperty, 2);

            RowDefinition rdErrorClose = new RowDefinition();
            rdErrorClose.Height = new GridLengthTypeConverter().ConvertFromInvariantString("50") as GridLength? ?? new GridLength();
            grdErrorClose.RowDefinitions.Add(rdErrorClose);

            Button btnClose = new Button();
            btnClose.SetValue(Grid.RowProperty, 0);
            btnClose.BackgroundColor = (Color)Application.Current.Resources["p_DarkBlue"];
            btnClose.Clicked += this.OnErrorClose_Clicked;
            btnClose.HeightRequest = 40;
            btnClose.HorizontalOptions = LayoutOptions.Center;
            btnClose.Text = Translate("btnClose");
            btnClose.TextColor = Color.White;
            btnClose.WidthRequest = 120;
            grdErrorClose.Children.Add(btnClose);

            grdPopupError.Children.Add(grdErrorClose);

            stkPopupError.Children.Add(grdPopupError);

            vwLayoutPopup.Content = stkPopupError;

            grdMainContent.Children.Add(vwLayoutPopup);

            this.Content = grdMainContent;
        }
    }
}
