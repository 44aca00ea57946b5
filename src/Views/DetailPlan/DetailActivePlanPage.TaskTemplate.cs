/*
 * Builds the task-list part of the plan detail page: the constructor creates a
 * DetailActivePlanPageViewModel from the plan data and makes it the page's binding context, and
 * CreateTaskItemView assembles each task row in code rather than XAML. Every row's controls bind
 * to properties of the task item they display, and the row's converters, colours and sizes are
 * looked up by key through FindResource. Tapping a row passes that task's Id to the view model's
 * TaskClickCommand. The TaskTapped flag on the view model blocks a second run while that flag is
 * still set.
 */
namespace zenvevan.Views.DetailPlan
{
    using global::zenvevan.Core.Helpers;
    using global::zenvevan.Core.Models.Authentication;
    using global::zenvevan.Core.Models.DigitalForm;
    using global::zenvevan.Core.Models.Maintenance;
    using global::zenvevan.Core.Models.Notifications;
    using global::zenvevan.Core.Models.Plans;
    using global::zenvevan.Core.Models.Preoperational;
    using global::zenvevan.Core.Models.Tasks;
    using global::zenvevan.ViewModels.DetailPlan;
    using global::zenvevan.Views.Base;
    using global::zenvevan.Views.DigitalForm;
    using Microsoft.AspNetCore.SignalR.Client;
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    #endregion
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailActivePlanPage : BaseContentPage
    {
        /// <summary>
        /// Created once in the constructor and also used as the page's BindingContext, so page
        /// bindings and the tap handler share this one instance.
        /// </summary>
        private DetailActivePlanPageViewModel viewModel;

        public DetailActivePlanPage(
            IList<PlanDetailModel> planDetails,
            IList<FormHeaderInstanceModel> form,
            WorkPackageModel WorkPackage,
            PlanModel PlanModel,
            IList<string> header,
            IList<PreOperationalCheckListModel> preCheck,
            IList<MaintenanceHeaderInstanceModel> maintenances, 
            bool IsOffline,
            List<BusinessPartnerModel> businessPartners = null,
            List<ProfitCenterModel> profits = null,
            List<PlanModel> listPlans = null)
        {
            // The maintenance and form instances are stored on the page itself, not passed to the
            // view model, and both are set before InitializeComponent runs.
            MaintenanceHeaderInstance = maintenances;
            FormHeaderInstace = form;
            InitializeComponent();
            viewModel = new DetailActivePlanPageViewModel(
                WorkPackage,
                PlanModel,
                header,
                preCheck,
                businessPartners,
                profits,
                listPlans);
            // IsOffline is set before the view model becomes the BindingContext, so bindings see
            // the offline state from their first evaluation.
            viewModel.IsOffline = IsOffline;
            this.BindingContext = viewModel;
        }

        public void ViewDetailTask_Tapped(object sender, EventArgs e)
        {
            // Guards against repeated taps: the flag is set here and is not cleared in this
            // method, so later taps do nothing until the flag is set back to false.
            if (!viewModel.TaskTapped)
            {
                viewModel.TaskTapped = true;
                // The sender is the row's TapGestureRecognizer, whose BindingContext is bound to
                // the task's Id, so the command receives the Id rather than the task object. For
                // example, tapping a task whose Id is 42 passes 42. ExecuteAsync is not awaited,
                // so the handler returns before the command finishes.
                viewModel.TaskClickCommand.ExecuteAsync((sender as BindableObject)?.BindingContext);
            }
        }

        private object FindResource(string key)
        {
            // Page-level resources take priority over application-level ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // The application dictionary is read through its indexer, so a key found in neither
            // dictionary is not turned into null here.
            return Application.Current.Resources[key];
        }

        private static string Translate(string text)
        {
            // Uses the translation markup extension directly from code and passes a null service
            // provider. The result is cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);
        }

        /// <summary>
        /// The row grid has five rows: a 50-unit title row, a row whose height comes from
        /// Repetitive through a converter, rows of 40 and 30 units, and an auto-sized row for the
        /// "completed by" text. Its five columns are a 3-unit status bar, a 25-unit checkbox, a
        /// star-sized main column, a 20-unit icon column and an auto-sized column.
        /// </summary>
        private View CreateTaskItemView()
        {
            var taskGrid = new Grid { Padding = new Thickness(5) };

            var tapGesture = new TapGestureRecognizer();
            // Binding the gesture's BindingContext to Id is what makes ViewDetailTask_Tapped
            // receive the task's Id as the command argument.
            tapGesture.SetBinding(BindableObject.BindingContextProperty, "Id");
            tapGesture.Tapped += ViewDetailTask_Tapped;
            taskGrid.GestureRecognizers.Add(tapGesture);

            var repetitiveRow = new RowDefinition();
            // Only this row's height depends on the item. The converter turns Repetitive into a
            // row height, and the schedule line placed in row 1 uses that height.
            repetitiveRow.SetBinding(RowDefinition.HeightProperty, new Binding("Repetitive", converter: (IValueConverter)FindResource("BoolToInvertedGridRowHeight")));
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            taskGrid.RowDefinitions.Add(repetitiveRow);
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Status bar
            var statusBar = new BoxView { Margin = new Thickness(-5, -6, 0, -6) };
            Grid.SetRow(statusBar, 0);
            Grid.SetRowSpan(statusBar, 5);
            Grid.SetColumn(statusBar, 0);
            statusBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColorBarStatus", converter: (IValueConverter)FindResource("StatusTaskColorConverter")));
            taskGrid.Children.Add(statusBar);

            // Selection checkbox
            var checkboxContainer = new StackLayout();
            Grid.SetRow(checkboxContainer, 0);
            Grid.SetColumn(checkboxContainer, 1);
            // The checkbox shows only when both IsInactive on the outer layout and ShowCheckbox on
            // the inner one are true.
            checkboxContainer.SetBinding(VisualElement.IsVisibleProperty, "IsInactive");
            var checkboxLayout = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };
            checkboxLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckbox");
            var selectedCheckBox = new CheckBox { Scale = 1.2 };
            // TwoWay writes the user's check back to the item's IsSelected.
            selectedCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
            checkboxLayout.Children.Add(selectedCheckBox);
            checkboxContainer.Children.Add(checkboxLayout);
            taskGrid.Children.Add(checkboxContainer);

            // Activation labels
            var activationContainer = new StackLayout { Margin = new Thickness(-35, -5, 0, 50) };
            Grid.SetRow(activationContainer, 0);
            Grid.SetColumn(activationContainer, 3);
            Grid.SetColumnSpan(activationContainer, 2);
            var scheduleLayout = new StackLayout();
            // The whole activation block is hidden when the DateToBool converter reports no usable
            // Schedule date. Inside it, ShowActivateOn and ShowActivateRepOn pick which caption
            // appears.
            scheduleLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Schedule", converter: (IValueConverter)FindResource("DateToBool")));

            var activateOnLayout = new StackLayout { Margin = new Thickness(30, 0, 0, 0) };
            activateOnLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowActivateOn");
            var activateOnLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = Translate("ActivateOn"),
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.End
            };
            activateOnLayout.Children.Add(activateOnLabel);
            scheduleLayout.Children.Add(activateOnLayout);

            var activateRepOnLayout = new StackLayout();
            activateRepOnLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowActivateRepOn");
            var activateRepOnLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = Translate("ActivateRepOn"),
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            activateRepOnLayout.Children.Add(activateRepOnLabel);
            scheduleLayout.Children.Add(activateRepOnLayout);
            activationContainer.Children.Add(scheduleLayout);
            taskGrid.Children.Add(activationContainer);

            // Task name
            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            taskGrid.Children.Add(nameLabel);

            // Confirmation icon
            var confirmationImage = new Image
            {
                Margin = new Thickness(-5, 0, 0, 0),
                HeightRequest = 20
            };
            Grid.SetRow(confirmationImage, 0);
            Grid.SetColumn(confirmationImage, 3);
            // Shares row 0, column 3 with the activation labels. The two are separated by the
            // activation stack's margins and by ShowIcons.
            confirmationImage.SetBinding(VisualElement.IsVisibleProperty, "ShowIcons");
            confirmationImage.SetBinding(Image.SourceProperty, new Binding("ConfirmationTask", converter: (IValueConverter)FindResource("ConfirmTaskImageConverter")));
            taskGrid.Children.Add(confirmationImage);

            // Chat and assistance icons
            var iconsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(iconsLayout, 0);
            Grid.SetColumn(iconsLayout, 4);
            iconsLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowIcons");
            iconsLayout.Children.Add(new Image
            {
                HeightRequest = 20,
                Source = "chat.png",
                WidthRequest = 20
            });
            var unreadMessagesLabel = new Label
            {
                Padding = new Thickness(0, 10, 0, 0),
                FontSize = 8,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            // The unread count is shown as bound, with no converter, beside a fixed chat icon.
            unreadMessagesLabel.SetBinding(Label.TextProperty, "TotalUnreadChatMessages");
            iconsLayout.Children.Add(unreadMessagesLabel);
            var needAssistanceImage = new Image
            {
                Source = "needAssistance.png",
                WidthRequest = 20
            };
            // Bound to the item property spelled NeedAssitence. A binding path that does not match
            // an item property leaves the icon's visibility at its default.
            needAssistanceImage.SetBinding(VisualElement.IsVisibleProperty, "NeedAssitence");
            iconsLayout.Children.Add(needAssistanceImage);
            taskGrid.Children.Add(iconsLayout);

            // Description and assigned users
            var descriptionLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            // Spans rows 2 and 3, the 40- and 30-unit rows, in the main column.
            Grid.SetRow(descriptionLayout, 2);
            Grid.SetRowSpan(descriptionLayout, 2);
            Grid.SetColumn(descriptionLayout, 2);
            var descriptionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = (int)FindResource("maxLines"),
                TextColor = (Color)FindResource("p_DarkBlue")
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLayout.Children.Add(descriptionLabel);

            var usersLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var totalUsersLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100
            };
            totalUsersLabel.SetBinding(Label.TextProperty, "TotalAssignedUsers");
            usersLayout.Children.Add(totalUsersLabel);
            var assignedUsersLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // Each entry in AssignedUsers is rendered with CreateAssignedUserItemView as a
            // horizontal run next to the total count.
            assignedUsersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "AssignedUsers");
            BindableLayout.SetItemTemplate(assignedUsersLayout, new DataTemplate(CreateAssignedUserItemView));
            usersLayout.Children.Add(assignedUsersLayout);
            descriptionLayout.Children.Add(usersLayout);
            taskGrid.Children.Add(descriptionLayout);

            // Schedule and repeat icon
            var scheduleInfoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };
            // Placed in the row whose height depends on Repetitive. It spans columns 2 to 4 and
            // aligns to the end, so the date and repeat icon sit at the right edge.
            Grid.SetRow(scheduleInfoLayout, 1);
            Grid.SetColumn(scheduleInfoLayout, 2);
            Grid.SetColumnSpan(scheduleInfoLayout, 3);
            var scheduleLabel = new Label
            {
                FontSize = (double)FindResource("fontMiniMicro"),
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalTextAlignment = TextAlignment.Center
            };
            scheduleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Schedule", converter: (IValueConverter)FindResource("DateToBool")));
            // Both bindings read Schedule: DateToBool decides visibility and DateFormat produces
            // the text.
            scheduleLabel.SetBinding(Label.TextProperty, new Binding("Schedule", converter: (IValueConverter)FindResource("DateFormat")));
            scheduleInfoLayout.Children.Add(scheduleLabel);
            var repeatImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                WidthRequest = 25
            };
            repeatImage.SetBinding(VisualElement.IsVisibleProperty, "Repetitive");
            // Visibility follows Repetitive, while the icon image is chosen from RepeatEnabled by
            // the converter.
            repeatImage.SetBinding(Image.SourceProperty, new Binding("RepeatEnabled", converter: (IValueConverter)FindResource("RepetitiveTaskIconConverter")));
            scheduleInfoLayout.Children.Add(repeatImage);
            taskGrid.Children.Add(scheduleInfoLayout);

            // Active time
            var activeTimeLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            // Sits in the 30-unit row 3 under the icon columns, with the value above its caption.
            Grid.SetRow(activeTimeLayout, 3);
            Grid.SetColumn(activeTimeLayout, 3);
            Grid.SetColumnSpan(activeTimeLayout, 2);
            var activeTimeLabel = new Label
            {
                FontSize = 8,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalOptions = LayoutOptions.Center
            };
            activeTimeLabel.SetBinding(Label.TextProperty, "ActiveTime");
            activeTimeLayout.Children.Add(activeTimeLabel);
            var activeTimeCaption = new Label
            {
                FontSize = 7,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = (Color)FindResource("p_DarkBlue"),
                VerticalOptions = LayoutOptions.Center
            };
            activeTimeCaption.SetBinding(Label.TextProperty, "ActiveTimeLabel");
            activeTimeLayout.Children.Add(activeTimeCaption);
            taskGrid.Children.Add(activeTimeLayout);

            // Completed by
            var completedByLabel = new Label { FontSize = (double)FindResource("fontPico") };
            Grid.SetRow(completedByLabel, 4);
            Grid.SetColumn(completedByLabel, 2);
            // Placed in the auto-sized last row, so the row takes space only when the
            // CompletedTaskConverter, applied to State, makes this label visible.
            completedByLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("State", converter: (IValueConverter)FindResource("CompletedTaskConverter")));
            completedByLabel.SetBinding(Label.TextProperty, "CompletedBy");
            taskGrid.Children.Add(completedByLabel);

            var taskFrame = new Frame
            {
                Margin = new Thickness(0, 8, 6, 8),
                Padding = new Thickness(0),
                CornerRadius = 5,
                HasShadow = false,
                IsClippedToBounds = true,
                Content = taskGrid
            };

            // The outer grid adds 20 units of horizontal padding around the frame. This outer grid
            // is the view returned for each task row.
            var container = new Grid { Padding = new Thickness(20, 0, 20, 0) };
            container.Children.Add(taskFrame);
            return container;
        }
    }
}
