/*
 * Builds the visual tree for one task card on the cancelled-plan detail page, and supplies the
 * loader for the assigned-user photos inside that card. TaskCardTemplate.LoadDataTemplate makes an
 * outer padded Grid. That Grid holds a Frame, and the Frame holds a six-row, six-column Grid whose
 * elements are bound to properties of the task item in the binding context. Converters, colours
 * and sizes are looked up in the page's resources first and then the application's. Taps go to the
 * page's ViewDetailTask_Tapped. For the assigned-user list, a DataTemplate is wired to a
 * UserPhotoTemplate, which builds each photo from the page's CreatePicTemplate; both loaders reach
 * the page through root, so it must be set before loading.
 */
namespace zenvevan.Views.DetailPlan
{
    using zenvevan.Core.Helpers;
    using zenvevan.Models;
    using zenvevan.Views.Base;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class DetailCancelledPlanPage : BaseContentPage
    {
        private sealed partial class TaskCardTemplate
        {
            /// <summary>
            /// Owning page. It supplies resources, the tap handler and, through the user-photo
            /// loader, the picture template; it must be non-null before LoadDataTemplate is called.
            /// </summary>
            internal DetailCancelledPlanPage root;
            /// <summary>
            /// Elements enclosing this template. They are appended after this card's own elements
            /// when the user-photo loader is created, so this must not be null, because
            /// Enumerable.Concat rejects a null source.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Runs each time the owning DataTemplate creates content and returns a new, unshared
            /// element tree for one task item; every binding below resolves against that item once
            /// it becomes the binding context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Page resources take priority, so a key defined on both the page and the
                // application resolves to the page's value.
                object Resource(string key)
                {
                    if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                        return value;
                    // Falls back to the application dictionary's indexer, so a key missing from
                    // both dictionaries fails here instead of yielding null.
                    return Application.Current.Resources[key];
                }

                // The translation is resolved once, when the card is built, so these label texts
                // do not follow later culture changes.
                string Translate(string text) =>
                    (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue(null);

                // Looked up on every call, so each label gets whatever p_DarkBlue resolves to at
                // build time.
                Color darkBlue() => (Color)Resource("p_DarkBlue");

                // Shared shape of the activation-notice labels: micro font, dark blue,
                // bottom-aligned text, and only the text key and vertical placement vary.
                Label ActivationLabel(string textKey, LayoutOptions verticalOptions) => new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Text = Translate(textKey),
                    TextColor = darkBlue(),
                    VerticalOptions = verticalOptions,
                    VerticalTextAlignment = TextAlignment.End
                };

                // The outer Grid adds 20 units of horizontal padding around the card and is the
                // element handed back to the template.
                var container = new Grid { Padding = new Thickness(20, 0, 20, 0) };
                var card = new Frame
                {
                    Margin = new Thickness(0, 8, 6, 8),
                    Padding = new Thickness(0),
                    CornerRadius = 5,
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                // The 5-unit padding here is what the status bar's negative margins work against.
                var taskGrid = new Grid { Padding = new Thickness(5) };

                // The tap recognizer sits on the inner grid, so a tap anywhere on the card body
                // raises it.
                var tapGesture = new TapGestureRecognizer();
                // Binding the recognizer's own binding context to Id means the sender passed to
                // ViewDetailTask_Tapped carries the task's Id rather than the whole item.
                tapGesture.SetBinding(BindableObject.BindingContextProperty, "Id");
                tapGesture.Tapped += root.ViewDetailTask_Tapped;
                taskGrid.GestureRecognizers.Add(tapGesture);

                // Rows: 0 holds the activation notice, 1 the name and icons, 2 the schedule, 3 and
                // 4 the description, 4 also the active time, and 5 the completed-by text.
                taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The height of row 2 is taken from Repetitive through the
                // BoolToInvertedGridRowHeight converter, so the schedule row's size changes with
                // the task's repetitive flag.
                var repetitiveRow = new RowDefinition();
                repetitiveRow.SetBinding(RowDefinition.HeightProperty,
                    new Binding("Repetitive", converter: (IValueConverter)Resource("BoolToInvertedGridRowHeight")));
                taskGrid.RowDefinitions.Add(repetitiveRow);
                // Rows 3 and 4 are fixed at 40 and 30, which gives the description block a steady
                // 70-unit height.
                taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                taskGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Columns: 0 is the 3-unit status bar, 1 a 10-unit gap, 2 the stretching text
                // column, and 3 to 5 are 20-unit icon slots.
                taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
                taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

                // Activation notice for inactive tasks
                var activationPanel = new StackLayout { HorizontalOptions = LayoutOptions.End };
                // Spans all six columns of row 0 and is right-aligned, so the notice sits above
                // the name at the card's right edge.
                Grid.SetRow(activationPanel, 0);
                Grid.SetColumn(activationPanel, 0);
                Grid.SetColumnSpan(activationPanel, 6);
                activationPanel.SetBinding(VisualElement.IsVisibleProperty, "IsInactive");

                // The repetitive branch is shown when Repetitive is true and the single branch
                // when it is false, so at most one branch is visible.
                var repetitivePanel = new StackLayout();
                repetitivePanel.SetBinding(VisualElement.IsVisibleProperty, "Repetitive");

                // Date-dependent: the notice is shown only when the DateToBool converter accepts
                // the Schedule value.
                var repetitiveScheduledPanel = new StackLayout();
                repetitiveScheduledPanel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Schedule", converter: (IValueConverter)Resource("DateToBool")));

                // A repetitive instance shows the ActivateOn text. The sibling below is bound to
                // the negated flag, so for a given item exactly one of the two labels is visible.
                var instancePanel = new StackLayout();
                instancePanel.SetBinding(VisualElement.IsVisibleProperty, "RepetitiveInstance");
                instancePanel.Children.Add(ActivationLabel("ActivateOn", LayoutOptions.EndAndExpand));
                repetitiveScheduledPanel.Children.Add(instancePanel);

                // A repetitive task that is not an instance shows the ActivateRepOn text instead,
                // placed at End rather than EndAndExpand.
                var nonInstancePanel = new StackLayout();
                nonInstancePanel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("RepetitiveInstance", converter: (IValueConverter)Resource("NegativeConverter")));
                nonInstancePanel.Children.Add(ActivationLabel("ActivateRepOn", LayoutOptions.End));
                repetitiveScheduledPanel.Children.Add(nonInstancePanel);

                repetitivePanel.Children.Add(repetitiveScheduledPanel);
                activationPanel.Children.Add(repetitivePanel);

                // A non-repetitive task nests three conditions, all of which must hold to show
                // ActivateOn: not repetitive, not a repetitive instance, and a Schedule accepted
                // by DateToBool.
                var singlePanel = new StackLayout();
                singlePanel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Repetitive", converter: (IValueConverter)Resource("NegativeConverter")));

                var singleNonInstancePanel = new StackLayout();
                singleNonInstancePanel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("RepetitiveInstance", converter: (IValueConverter)Resource("NegativeConverter")));

                var singleScheduledPanel = new StackLayout();
                singleScheduledPanel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Schedule", converter: (IValueConverter)Resource("DateToBool")));
                singleScheduledPanel.Children.Add(ActivationLabel("ActivateOn", LayoutOptions.EndAndExpand));

                singleNonInstancePanel.Children.Add(singleScheduledPanel);
                singlePanel.Children.Add(singleNonInstancePanel);
                activationPanel.Children.Add(singlePanel);
                taskGrid.Children.Add(activationPanel);

                // Status bar
                var statusBar = new BoxView { Margin = new Thickness(-5, -6, 0, -6) };
                // Column 0 by default, spanning all six rows. The -5 left margin cancels the
                // grid's 5-unit padding so the bar reaches the frame's edge, and the -6 top and
                // bottom margins stretch it vertically.
                Grid.SetRow(statusBar, 0);
                Grid.SetRowSpan(statusBar, 6);
                statusBar.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("ColorBarStatus", converter: (IValueConverter)Resource("StatusTaskColorConverter")));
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
                // Sits in the stretching column. The 20-unit right margin leaves room for the
                // confirmation icon, which is pulled left into that space by its -20 margin.
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextColorProperty, "p_DarkBlue");
                taskGrid.Children.Add(nameLabel);

                // Confirmation icon
                var confirmationImage = new Image
                {
                    Margin = new Thickness(-20, 0, 5, 0),
                    HeightRequest = 20,
                    WidthRequest = 20
                };
                // Shares row 1 with the name in the first 20-unit icon column.
                Grid.SetRow(confirmationImage, 1);
                Grid.SetColumn(confirmationImage, 3);
                // Visibility depends on the task State, while the picture depends on
                // ConfirmationTask, so the two can change independently.
                confirmationImage.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("State", converter: (IValueConverter)Resource("PlanStatusToBool")));
                confirmationImage.SetBinding(Image.SourceProperty,
                    new Binding("ConfirmationTask", converter: (IValueConverter)Resource("ConfirmTaskImageConverter")));
                taskGrid.Children.Add(confirmationImage);

                // Chat and assistance icons
                var iconsPanel = new StackLayout
                {
                    Margin = new Thickness(-10, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal
                };
                // Column 4 is 20 units wide, but this horizontal panel holds two 20-unit images
                // plus a label, so its -10 margin and start alignment let it spill across its
                // neighbours.
                Grid.SetRow(iconsPanel, 1);
                Grid.SetColumn(iconsPanel, 4);
                // The whole chat and assistance group is hidden when ShowIcons is false, whatever
                // the inner bindings say.
                iconsPanel.SetBinding(VisualElement.IsVisibleProperty, "ShowIcons");

                // The chat icon has no binding of its own and is visible whenever the panel is.
                iconsPanel.Children.Add(new Image
                {
                    HeightRequest = 20,
                    Source = ImageSource.FromFile("chat.png"),
                    WidthRequest = 20
                });

                // The unread count is top-aligned beside the chat icon at a fixed 8-point size,
                // like a small badge.
                var unreadLabel = new Label
                {
                    FontSize = 8,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                // Shows whatever TotalUnreadChatMessages holds, with no converter, so a zero count
                // is displayed as text too.
                unreadLabel.SetBinding(Label.TextProperty, "TotalUnreadChatMessages");
                iconsPanel.Children.Add(unreadLabel);

                // The -3 margin pulls the assistance icon slightly toward the unread count.
                var assistanceImage = new Image
                {
                    Margin = new Thickness(-3, 0, 0, 0),
                    HeightRequest = 20,
                    Source = ImageSource.FromFile("needAssistance.png"),
                    WidthRequest = 20
                };
                // The property name NeedAssitence must match the item's property exactly; a
                // mismatch would leave the default visibility in place.
                assistanceImage.SetBinding(VisualElement.IsVisibleProperty, "NeedAssitence");
                iconsPanel.Children.Add(assistanceImage);
                taskGrid.Children.Add(iconsPanel);

                // Description and assigned users
                var descriptionPanel = new StackLayout { Orientation = StackOrientation.Vertical };
                // Spans rows 3 and 4 (70 units in total) in the stretching column, holding the
                // description with the assigned-user row below it.
                Grid.SetRow(descriptionPanel, 3);
                Grid.SetRowSpan(descriptionPanel, 2);
                Grid.SetColumn(descriptionPanel, 2);

                // The maxLines resource is unboxed to int, so it must be stored as an integer; a
                // double or string there would fail the cast.
                var descriptionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = (int)Resource("maxLines"),
                    TextColor = darkBlue()
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionPanel.Children.Add(descriptionLabel);

                // A horizontal row with the user count first and then the user photos.
                var usersRow = new StackLayout { Orientation = StackOrientation.Horizontal };

                // A fixed width of 100 keeps the photos starting at the same horizontal position
                // on every card.
                var totalUsersLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = darkBlue(),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 100
                };
                totalUsersLabel.SetBinding(Label.TextProperty, "TotalAssignedUsers");
                usersRow.Children.Add(totalUsersLabel);

                // BindableLayout creates one child per entry in AssignedUsers using the item
                // template set below, and the binding context of each child is that entry.
                var assignedUsersLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                assignedUsersLayout.SetBinding(BindableLayout.ItemsSourceProperty, "AssignedUsers");

                // This DataTemplate has no type; its content comes only from the loader assigned
                // through IDataTemplate.LoadTemplate.
                var assignedUsersTemplate = new DataTemplate();
                // The child loader gets the enclosing elements ordered from innermost outward: the
                // user template, its layout, the users row, the description panel, the task grid,
                // the card and the container, followed by this template's own entries. With two
                // inherited entries, for example, it receives nine.
                var userTemplateLoader = new UserPhotoTemplate
                {
                    parentValues = new object[]
                    {
                        assignedUsersTemplate, assignedUsersLayout, usersRow, descriptionPanel, taskGrid, card, container
                    }.Concat(parentValues).ToArray(),
                    root = root
                };
                ((Xamarin.Forms.Internals.IDataTemplate)assignedUsersTemplate).LoadTemplate = userTemplateLoader.LoadDataTemplate;
                // The item template must be in place for BindableLayout to build the photo
                // children from AssignedUsers.
                BindableLayout.SetItemTemplate(assignedUsersLayout, assignedUsersTemplate);
                usersRow.Children.Add(assignedUsersLayout);

                descriptionPanel.Children.Add(usersRow);
                taskGrid.Children.Add(descriptionPanel);

                // Schedule and repetition
                var schedulePanel = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5
                };
                // Row 2 across columns 2 to 5, right-expanding, so the date and the repeat icon
                // line up at the card's right side.
                Grid.SetRow(schedulePanel, 2);
                Grid.SetColumn(schedulePanel, 2);
                Grid.SetColumnSpan(schedulePanel, 4);

                // The fontMiniMicro resource is unboxed to double, so it must be stored as a
                // double.
                var scheduleLabel = new Label
                {
                    FontSize = (double)Resource("fontMiniMicro"),
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = darkBlue(),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The same Schedule value drives both visibility (DateToBool) and text
                // (DateFormat), so the label is hidden rather than showing a formatted empty date.
                scheduleLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Schedule", converter: (IValueConverter)Resource("DateToBool")));
                scheduleLabel.SetBinding(Label.TextProperty,
                    new Binding("Schedule", converter: (IValueConverter)Resource("DateFormat")));
                schedulePanel.Children.Add(scheduleLabel);

                // The repeat icon is visible only for repetitive tasks, and its picture is chosen
                // from RepeatEnabled by RepetitiveTaskIconConverter.
                var repetitiveImage = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 25,
                    WidthRequest = 25
                };
                repetitiveImage.SetBinding(VisualElement.IsVisibleProperty, "Repetitive");
                repetitiveImage.SetBinding(Image.SourceProperty,
                    new Binding("RepeatEnabled", converter: (IValueConverter)Resource("RepetitiveTaskIconConverter")));
                schedulePanel.Children.Add(repetitiveImage);
                taskGrid.Children.Add(schedulePanel);

                // Active time
                var activeTimePanel = new StackLayout { Orientation = StackOrientation.Vertical };
                // Row 4 across the last two 20-unit columns, under the description's right edge.
                Grid.SetRow(activeTimePanel, 4);
                Grid.SetColumn(activeTimePanel, 4);
                Grid.SetColumnSpan(activeTimePanel, 2);

                // The value line uses 8 points and the caption below it 7, so both fit in the
                // 40-unit width of the two columns.
                var activeTimeLabel = new Label
                {
                    FontSize = 8,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = darkBlue(),
                    VerticalOptions = LayoutOptions.Center
                };
                activeTimeLabel.SetBinding(Label.TextProperty, "ActiveTime");
                activeTimePanel.Children.Add(activeTimeLabel);

                // The caption comes from the item's ActiveTimeLabel property rather than a
                // translated key, so the item controls its wording.
                var activeTimeCaption = new Label
                {
                    FontSize = 7,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = darkBlue(),
                    VerticalOptions = LayoutOptions.Center
                };
                activeTimeCaption.SetBinding(Label.TextProperty, "ActiveTimeLabel");
                activeTimePanel.Children.Add(activeTimeCaption);
                taskGrid.Children.Add(activeTimePanel);

                // Completed by
                var completedByLabel = new Label { FontSize = (double)Resource("fontPico") };
                // The fontPico resource must be a double. The label sits in the bottom Auto row,
                // shown only when CompletedTaskConverter accepts State.
                Grid.SetRow(completedByLabel, 5);
                Grid.SetColumn(completedByLabel, 2);
                completedByLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("State", converter: (IValueConverter)Resource("CompletedTaskConverter")));
                completedByLabel.SetBinding(Label.TextProperty, "CompletedBy");
                taskGrid.Children.Add(completedByLabel);

                // The inner grid becomes the frame's content. The frame's clipping and corner
                // radius trim the status bar that bleeds into the padding.
                card.Content = taskGrid;
                container.Children.Add(card);
                // The outer grid is the root of the item's tree; the task item set as its binding
                // context flows down to every bound element above.
                return container;
            }
        }

        private sealed partial class UserPhotoTemplate
        {
            /// <summary>
            /// The page whose CreatePicTemplate supplies each assigned-user photo; it must be set
            /// before loading.
            /// </summary>
            internal DetailCancelledPlanPage root;
            /// <summary>
            /// The chain of enclosing elements received from the task card loader.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each assigned user calls CreatePicTemplate again and creates content from the
            /// template it returns, so the photo's look is decided by the page.
            /// </summary>
            internal object LoadDataTemplate() => root.CreatePicTemplate().CreateContent();
        }
    }
}
