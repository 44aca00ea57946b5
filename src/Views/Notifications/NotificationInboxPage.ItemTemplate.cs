/*
 * Builds, in code, the template for each entry in the notification inbox list: a rounded Frame
 * holding a four-row grid with the title, an image-and-message row beside a respond button, an
 * optional response line and the received date. Most bindings resolve against the item's
 * NotificationHistoryViewModel. The respond command instead comes from the ancestor
 * NotificationInboxViewModel, so one command serves every row and receives the tapped item as its
 * parameter. Styling values are read through FindResource and fixed texts through Translate, both
 * at the moment a cell is built.
 */
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications {
    public partial class NotificationInboxPage : Base.BaseContentPage {

        /// <summary>
        /// The lambda runs each time the list needs a new cell, so every item gets its own control
        /// tree, and every resource key used below must exist in the page or application dictionary
        /// by then.
        /// </summary>
        DataTemplate LoadDataTemplate() {
            return
                new DataTemplate(() => {
                    Frame frame = new Frame {
                        Margin = new Thickness(5, 12),
                        Padding = new Thickness(10),
                        CornerRadius = 10,
                        HasShadow = false,
                        IsClippedToBounds = true
                    };
                    // The frame's background follows ReadDate through the NotificationReadToColor
                    // converter, so its color can change when ReadDate changes.
                    frame.SetBinding(VisualElement.BackgroundColorProperty,
                        new Binding(nameof(ViewModels.NotificationHistoryViewModel.ReadDate),
                            converter: (IValueConverter)FindResource("NotificationReadToColor")));

                    Label titleLabel = new Label {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = (Color)FindResource("p_DarkBlue")
                    };
                    // Attached row and column values set here only take effect once the control is
                    // added to a grid further down; this label goes in the Auto-height top row.
                    Grid.SetRow(titleLabel, 0);
                    titleLabel.SetBinding(Label.TextProperty, nameof(ViewModels.NotificationHistoryViewModel.Title));

                    // A fixed 30 by 30 size with CircleTransformation renders the image cropped to
                    // a circle, whatever the source's aspect ratio.
                    FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 30,
                        Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>() {
                            new FFImageLoading.Transformations.CircleTransformation()
                        },
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 30
                    };
                    // When HasImage is false the image is hidden and the message label shifts left
                    // to take its place.
                    image.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.NotificationHistoryViewModel.HasImage));
                    image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, nameof(ViewModels.NotificationHistoryViewModel.ImageUrl));

                    // The 50-unit height, three-line limit and tail truncation keep long messages
                    // inside the 55-unit detail row instead of growing the cell.
                    Label messageLabel = new Label {
                        FontSize = (double)FindResource("fontMicro"),
                        HeightRequest = 50,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        MaxLines = 3,
                        TextColor = Color.Black,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    messageLabel.SetBinding(Label.TextProperty, nameof(ViewModels.NotificationHistoryViewModel.Message));

                    StackLayout messageLayout = new StackLayout {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            image,
                            messageLabel
                        }
                    };
                    // Column 0 of detailGrid is the star column, so the message gets all width
                    // left after the fixed 80-unit column.
                    Grid.SetColumn(messageLayout, 0);

                    Button respondButton = new Button {
                        Padding = new Thickness(1),
                        FontSize = (double)FindResource("fontMiniMicro"),
                        HeightRequest = 30,
                        Text = Translate("btnRespond"),
                        TextColor = Color.White,
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetColumn(respondButton, 1);
                    respondButton.SetBinding(VisualElement.BackgroundColorProperty,
                        new Binding(nameof(ViewModels.NotificationHistoryViewModel.HasResponse),
                            converter: (IValueConverter)FindResource("BackgroundColorEnableConverter")));
                    // Binding the context to "." keeps the button on the row's item, so the
                    // plain-path bindings on this button resolve against that item.
                    respondButton.SetBinding(BindableObject.BindingContextProperty, ".");
                    // FindAncestorBindingContext walks up the visual tree to the first ancestor
                    // whose BindingContext is a NotificationInboxViewModel, so the command is
                    // resolved on the inbox view model rather than on the item.
                    respondButton.SetBinding(Button.CommandProperty,
                        new Binding(nameof(ViewModels.NotificationInboxViewModel.AskForResponseCommand),
                            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext,
                                typeof(ViewModels.NotificationInboxViewModel))));
                    // The item itself becomes the command parameter, which is how the shared
                    // command knows which notification was tapped.
                    respondButton.SetBinding(Button.CommandParameterProperty, ".");
                    // Whether the button can be tapped follows HasResponse through the
                    // NegativeConverter resource, while its color follows the same property
                    // through a different converter.
                    respondButton.SetBinding(VisualElement.IsEnabledProperty,
                        new Binding(nameof(ViewModels.NotificationHistoryViewModel.HasResponse),
                            converter: (IValueConverter)FindResource("NegativeConverter")));
                    // The button appears only for items whose RequireResponse is true.
                    respondButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.NotificationHistoryViewModel.RequireResponse));

                    // This layout shares column 1 with the respond button; its chevron image is
                    // hidden with no binding, so as written it never appears.
                    StackLayout chevronLayout = new StackLayout {
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Image {
                                HeightRequest = 25,
                                IsVisible = false,
                                Source = ImageSource.FromFile("chevron_right.png"),
                                WidthRequest = 25
                            }
                        }
                    };
                    Grid.SetColumn(chevronLayout, 1);

                    // Two columns: a star column for the message and a fixed 80-unit column for
                    // the button.
                    Grid detailGrid = new Grid {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = 80 }
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            messageLayout,
                            respondButton,
                            chevronLayout
                        }
                    };
                    // Row 1 has a fixed height of 55, so the detail area keeps that height
                    // whatever the message length.
                    Grid.SetRow(detailGrid, 1);

                    Label responseLabel = new Label {
                        FontSize = (double)FindResource("fontMicro"),
                        TextColor = Color.Black
                    };
                    // The raw Response value is shown through ResponseNotificationConverter, not
                    // as stored.
                    responseLabel.SetBinding(Label.TextProperty,
                        new Binding(nameof(ViewModels.NotificationHistoryViewModel.Response),
                            converter: (IValueConverter)FindResource("ResponseNotificationConverter")));

                    StackLayout responseLayout = new StackLayout {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            responseLabel
                        }
                    };
                    Grid.SetRow(responseLayout, 2);
                    // Hiding this layout does not collapse row 2, because that row has a fixed
                    // 15-unit height; a cell without a response keeps an empty gap there.
                    responseLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModels.NotificationHistoryViewModel.HasResponse));

                    Label receivedDateLabel = new Label {
                        FontSize = (double)FindResource("fontMicro"),
                        TextColor = Color.Black
                    };
                    receivedDateLabel.SetBinding(Label.TextProperty, nameof(ViewModels.NotificationHistoryViewModel.ReceivedStr));

                    // A translated prefix label followed by ReceivedStr, which is shown as the
                    // view model supplies it.
                    StackLayout receivedLayout = new StackLayout {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new Label {
                                FontSize = (double)FindResource("fontMicro"),
                                Text = Translate("lblRecivedOn"),
                                TextColor = Color.Black
                            },
                            receivedDateLabel
                        }
                    };
                    Grid.SetRow(receivedLayout, 3);

                    // Rows: title sized to content, then fixed rows of 55, 15 and 15, so only the
                    // title changes the cell height.
                    frame.Content = new Grid {
                        Padding = new Thickness(0),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = 55 },
                            new RowDefinition { Height = 15 },
                            new RowDefinition { Height = 15 }
                        },
                        Children =
                        {
                            titleLabel,
                            detailGrid,
                            responseLayout,
                            receivedLayout
                        }
                    };
                    return frame;
                });
        }

        /// <summary>
        /// Checks the page's own dictionary first, if present, then the application's; the
        /// application indexer throws when the key exists in neither. Callers cast the result, so a
        /// value of the wrong type (such as a font size that is not a double) throws at the cast.
        /// </summary>
        object FindResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        static string Translate(string key) {
            // Calls TranslateExtension directly as a markup extension with a null service provider
            // and casts the result to string, so its ProvideValue must work without a provider.
            return (string)((IMarkupExtension)new Core.Helpers.TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
