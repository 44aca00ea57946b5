/*
 * Builds in code the visual tree for one completed-task row: an outer padded grid holds a rounded,
 * clipped Frame, and inside it a six-row, six-column grid lays out the status bar, name, icons,
 * description, assigned users, schedule, active time and completer. Displayed values come from
 * bindings against the row's BindingContext, so one instance per call can be reused for any task
 * item. Converters, colours and sizes are looked up by key through FindResource, first in the
 * page's own Resources and then in the application's. Tapping the row goes to
 * ViewDetailTask_Tapped, and CreatePictureTemplate supplies the per-user item template.
 */
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.DetailPlan
{
	public partial class DetailCompletedPlanPage : BaseContentPage
    {
        /// <summary>
        /// Resolves a resource key with page-level entries taking precedence over application-level
        /// ones. The fallback uses the indexer rather than TryGetValue, so a key missing from both
        /// dictionaries is not quietly turned into null here.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Runs TranslateExtension by hand with a null service provider and casts the result to
        /// string. The text is fixed when the element is built and is not a binding, so it does not
        /// follow later changes.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Shared factory for the small activation hints, which use the Micro named size and
        /// bottom-aligned text; only the text key, vertical placement and colour differ between
        /// callers.
        /// </summary>
        private Label CreateActivationLabel(string textKey, LayoutOptions verticalOptions, Color textColor)
        {
            return new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = Translate(textKey),
                TextColor = textColor,
                VerticalOptions = verticalOptions,
                VerticalTextAlignment = TextAlignment.End
            };
        }

        private object CreateCompletedTaskTemplate()
        {
            // These three resources are fetched once and reused by many elements below. Each cast
            // assumes the resource holds that exact type.
            var darkBlue = (Color)FindResource("p_DarkBlue");
            var dateToBool = (IValueConverter)FindResource("DateToBool");
            var negativeConverter = (IValueConverter)FindResource("NegativeConverter");

            var taskGrid = new Grid { Padding = new Thickness(5) };

            var tapGesture = new TapGestureRecognizer();
            // Binding the recognizer's BindingContext to Id means the tap handler receives the
            // task's Id as context rather than the whole task item.
            tapGesture.SetBinding(BindableObject.BindingContextProperty, "Id");
            tapGesture.Tapped += ViewDetailTask_Tapped;
            taskGrid.GestureRecognizers.Add(tapGesture);

            // Rows in order: 0 auto (activation hints), 1 auto (name and icons), 2 height bound to
            // Repetitive (schedule), 3 fixed 40, 4 fixed 30, 5 auto (completed by). The
            // description spans rows 3 and 4, so it gets 70 units.
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var repetitiveRow = new RowDefinition();
            repetitiveRow.SetBinding(RowDefinition.HeightProperty,
                new Binding("Repetitive", converter: (IValueConverter)FindResource("BoolToInvertedGridRowHeight")));
            taskGrid.RowDefinitions.Add(repetitiveRow);
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Columns: 0 is 3 wide for the status bar, 1 is a 10-unit gap, 2 takes the remaining
            // star width for text, and 3 to 5 are 20 each for icons and active time.
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            // Activation hints for inactive tasks
            var inactivePanel = new StackLayout { HorizontalOptions = LayoutOptions.End };
            // The hint panel spans all six columns of the first row and is right-aligned; nothing
            // inside it shows unless IsInactive is true.
            Grid.SetRow(inactivePanel, 0);
            Grid.SetColumn(inactivePanel, 0);
            Grid.SetColumnSpan(inactivePanel, 6);
            inactivePanel.SetBinding(VisualElement.IsVisibleProperty, "IsInactive");

            // Visibility is nested, so a hint appears only when every enclosing panel is visible.
            // In the repetitive branch, Repetitive and the DateToBool result for Schedule must
            // both be true. Below that, the same RepetitiveInstance property picks between
            // "ActivateOn", bound directly, and "ActivateRepOn", bound through NegativeConverter.
            var repetitivePanel = new StackLayout();
            repetitivePanel.SetBinding(VisualElement.IsVisibleProperty, "Repetitive");

            var repetitiveSchedulePanel = new StackLayout();
            repetitiveSchedulePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Schedule", converter: dateToBool));

            var instancePanel = new StackLayout();
            instancePanel.SetBinding(VisualElement.IsVisibleProperty, "RepetitiveInstance");
            instancePanel.Children.Add(CreateActivationLabel("ActivateOn", LayoutOptions.EndAndExpand, darkBlue));
            repetitiveSchedulePanel.Children.Add(instancePanel);

            var notInstancePanel = new StackLayout();
            notInstancePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RepetitiveInstance", converter: negativeConverter));
            notInstancePanel.Children.Add(CreateActivationLabel("ActivateRepOn", LayoutOptions.End, darkBlue));
            repetitiveSchedulePanel.Children.Add(notInstancePanel);

            repetitivePanel.Children.Add(repetitiveSchedulePanel);
            inactivePanel.Children.Add(repetitivePanel);

            // The non-repetitive branch passes Repetitive and RepetitiveInstance through
            // NegativeConverter, then also requires Schedule to pass DateToBool, before it shows
            // the single "ActivateOn" hint.
            var singlePanel = new StackLayout();
            singlePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Repetitive", converter: negativeConverter));

            var singleNotInstancePanel = new StackLayout();
            singleNotInstancePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RepetitiveInstance", converter: negativeConverter));

            var singleSchedulePanel = new StackLayout();
            singleSchedulePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Schedule", converter: dateToBool));
            singleSchedulePanel.Children.Add(CreateActivationLabel("ActivateOn", LayoutOptions.EndAndExpand, darkBlue));

            singleNotInstancePanel.Children.Add(singleSchedulePanel);
            singlePanel.Children.Add(singleNotInstancePanel);
            inactivePanel.Children.Add(singlePanel);
            taskGrid.Children.Add(inactivePanel);

            // Status colour bar
            var statusBar = new BoxView { Margin = new Thickness(-5, -6, 0, -6) };
            Grid.SetRow(statusBar, 0);
            // No column is set, so the bar sits in the 3-unit column 0 and spans all six rows.
            Grid.SetRowSpan(statusBar, 6);
            statusBar.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("ColorBarStatus", converter: (IValueConverter)FindResource("StatusTaskColorConverter")));
            taskGrid.Children.Add(statusBar);

            // Task name
            var nameLabel = new Label
            {
                Margin = new Thickness(0, 0, 20, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(nameLabel, 1);
            Grid.SetColumn(nameLabel, 2);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.SetBinding(Label.TextColorProperty, "p_DarkBlue");
            taskGrid.Children.Add(nameLabel);

            // Confirmation icon
            var confirmImage = new Image
            {
                Margin = new Thickness(-20, 0, 5, 0),
                HeightRequest = 20,
                WidthRequest = 20
            };
            Grid.SetRow(confirmImage, 1);
            Grid.SetColumn(confirmImage, 3);
            // The icon shows only when State passes PlanStatusToBool, and the ConfirmationTask
            // value picks its picture.
            confirmImage.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("State", converter: (IValueConverter)FindResource("PlanStatusToBool")));
            confirmImage.SetBinding(Image.SourceProperty,
                new Binding("ConfirmationTask", converter: (IValueConverter)FindResource("ConfirmTaskImageConverter")));
            taskGrid.Children.Add(confirmImage);

            // Chat and assistance icons
            var iconsPanel = new StackLayout
            {
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(iconsPanel, 1);
            Grid.SetColumn(iconsPanel, 4);
            // The whole group of chat and assistance icons hides when ShowIcons is false. Its -10
            // left margin shifts it toward the confirmation icon.
            iconsPanel.SetBinding(VisualElement.IsVisibleProperty, "ShowIcons");

            iconsPanel.Children.Add(new Image
            {
                HeightRequest = 20,
                Source = ImageSource.FromFile("chat.png"),
                WidthRequest = 20
            });

            var unreadLabel = new Label
            {
                FontSize = 8,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            // The unread count is shown as text next to the fixed chat image, in an 8-point font.
            unreadLabel.SetBinding(Label.TextProperty, "TotalUnreadChatMessages");
            iconsPanel.Children.Add(unreadLabel);

            var assistanceImage = new Image
            {
                Margin = new Thickness(-3, 0, 0, 0),
                HeightRequest = 20,
                Source = ImageSource.FromFile("needAssistance.png"),
                WidthRequest = 20
            };
            // The assistance icon has its own visibility flag, so it shows only when both
            // ShowIcons and NeedAssitence are true.
            assistanceImage.SetBinding(VisualElement.IsVisibleProperty, "NeedAssitence");
            iconsPanel.Children.Add(assistanceImage);
            taskGrid.Children.Add(iconsPanel);

            // Description and assigned users
            var descriptionPanel = new StackLayout { Orientation = StackOrientation.Vertical };
            // Rows 3 and 4 in the star column give the description and users 40 + 30 units of
            // height.
            Grid.SetRow(descriptionPanel, 3);
            Grid.SetRowSpan(descriptionPanel, 2);
            Grid.SetColumn(descriptionPanel, 2);

            var descriptionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = (int)FindResource("maxLines"),
                TextColor = darkBlue
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionPanel.Children.Add(descriptionLabel);

            var usersPanel = new StackLayout { Orientation = StackOrientation.Horizontal };

            var totalUsersLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = darkBlue,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100
            };
            totalUsersLabel.SetBinding(Label.TextProperty, "TotalAssignedUsers");
            usersPanel.Children.Add(totalUsersLabel);

            var assignedUsersLayout = new StackLayout();
            // BindableLayout creates one CreatePictureTemplate item for each entry in
            // AssignedUsers. Orientation is a plain property, so setting it after the binding
            // makes no difference.
            assignedUsersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "AssignedUsers");
            assignedUsersLayout.Orientation = StackOrientation.Horizontal;
            BindableLayout.SetItemTemplate(assignedUsersLayout, CreatePictureTemplate());
            usersPanel.Children.Add(assignedUsersLayout);

            descriptionPanel.Children.Add(usersPanel);
            taskGrid.Children.Add(descriptionPanel);

            // Schedule and repeat icon
            var schedulePanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };
            // The schedule sits in row 2, whose height is bound to Repetitive. It spans columns 2
            // to 5 and is right-aligned.
            Grid.SetRow(schedulePanel, 2);
            Grid.SetColumn(schedulePanel, 2);
            Grid.SetColumnSpan(schedulePanel, 4);

            var scheduleLabel = new Label
            {
                FontSize = (double)FindResource("fontMiniMicro"),
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = darkBlue,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The same Schedule value drives both visibility, through DateToBool, and the text,
            // through DateFormat, so an unset schedule hides the label instead of showing empty
            // text.
            scheduleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Schedule", converter: dateToBool));
            scheduleLabel.SetBinding(Label.TextProperty,
                new Binding("Schedule", converter: (IValueConverter)FindResource("DateFormat")));
            schedulePanel.Children.Add(scheduleLabel);

            var repeatImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                WidthRequest = 25
            };
            // The repeat icon is visible only for repetitive tasks. RepeatEnabled chooses which
            // icon is shown.
            repeatImage.SetBinding(VisualElement.IsVisibleProperty, "Repetitive");
            repeatImage.SetBinding(Image.SourceProperty,
                new Binding("RepeatEnabled", converter: (IValueConverter)FindResource("RepetitiveTaskIconConverter")));
            schedulePanel.Children.Add(repeatImage);
            taskGrid.Children.Add(schedulePanel);

            // Active time
            var activeTimePanel = new StackLayout { Orientation = StackOrientation.Vertical };
            // Columns 4 and 5 in row 4 give the active time a 40-unit-wide slot, holding a value
            // label above a caption label.
            Grid.SetRow(activeTimePanel, 4);
            Grid.SetColumn(activeTimePanel, 4);
            Grid.SetColumnSpan(activeTimePanel, 2);

            var activeTimeLabel = new Label
            {
                FontSize = 8,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = darkBlue,
                VerticalOptions = LayoutOptions.Center
            };
            activeTimeLabel.SetBinding(Label.TextProperty, "ActiveTime");
            activeTimePanel.Children.Add(activeTimeLabel);

            var activeTimeCaption = new Label
            {
                FontSize = 7,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = darkBlue,
                VerticalOptions = LayoutOptions.Center
            };
            activeTimeCaption.SetBinding(Label.TextProperty, "ActiveTimeLabel");
            activeTimePanel.Children.Add(activeTimeCaption);
            taskGrid.Children.Add(activeTimePanel);

            // Completed by
            var completedByLabel = new Label { FontSize = (double)FindResource("fontPico") };
            // The completer's name goes in the last, auto-sized row under the description. It
            // shows only when State passes CompletedTaskConverter.
            Grid.SetRow(completedByLabel, 5);
            Grid.SetColumn(completedByLabel, 2);
            completedByLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("State", converter: (IValueConverter)FindResource("CompletedTaskConverter")));
            completedByLabel.SetBinding(Label.TextProperty, "CompletedBy");
            taskGrid.Children.Add(completedByLabel);

            // The zero-padding Frame supplies the rounded 5-unit corners. IsClippedToBounds keeps
            // the status bar's overhang inside them.
            var taskFrame = new Frame
            {
                Margin = new Thickness(0, 8, 6, 8),
                Padding = new Thickness(0),
                CornerRadius = 5,
                HasShadow = false,
                IsClippedToBounds = true,
                Content = taskGrid
            };

            // The outer grid adds 20 units of horizontal padding around the card. Together with
            // the Frame's margins, this spaces neighbouring rows 16 units apart vertically.
            var container = new Grid { Padding = new Thickness(20, 0, 20, 0) };
            container.Children.Add(taskFrame);
            return container;
        }
    }
}
