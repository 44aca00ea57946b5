/*
 * Builds the notification-creation page in code: a form bound to a new
 * NotificationCreateViewModel, with a loading indicator and a hidden confirmation overlay stacked
 * over it in one root grid.
 */
using zenvevan.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zenvevan.Core.Helpers;
using zenvevan.Core.Behaviors;
using zenvevan.Controls;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using Plugin.FilePicker;

namespace zenvevan.Views.Notifications
{
    public partial class NotificationCreatePage : ContentPage
    {
        private void InitializeComponent()
        {
            Color darkBlue = GetResource<Color>("p_DarkBlue");
            Color orange = GetResource<Color>("p_Orange");
            double fontSmall = GetResource<double>("fontSmall");

            BackgroundColor = GetResource<Color>("p_Gray");
            BindingContext = new NotificationCreateViewModel();

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = GetResource<double>("fontTitle"),
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1,
                Text = Translate("lblCreateNotification"),
                TextColor = darkBlue
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            NavigationPage.SetTitleView(this, titleLabel);

            var formGrid = new Grid
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var responseLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSmall,
                Text = Translate("lblNotifyResponse"),
                TextColor = darkBlue
            };
            formGrid.Children.Add(responseLabel, 0, 0);

            var answersLayout = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var answerYesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            answerYes = new CheckBox();
            answerYes.CheckedChanged += answerYes_CheckedChanged;
            answerYes.HorizontalOptions = LayoutOptions.Start;
            answerYes.IsChecked = false;
            answerYes.VerticalOptions = LayoutOptions.Center;
            answerYes.Color = darkBlue;
            answerYesLayout.Children.Add(answerYes);
            answerYesLayout.Children.Add(new Label
            {
                Text = Translate("notificationAnswerYes"),
                TextColor = darkBlue,
                VerticalOptions = LayoutOptions.Center
            });
            answersLayout.Children.Add(answerYesLayout);

            var answerNoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            answerNo = new CheckBox();
            answerNo.CheckedChanged += answerNo_CheckedChanged;
            answerNo.IsChecked = true;
            answerNo.VerticalOptions = LayoutOptions.Center;
            answerNo.Color = darkBlue;
            answerNoLayout.Children.Add(answerNo);
            answerNoLayout.Children.Add(new Label
            {
                Text = Translate("notificationAnswerNo"),
                TextColor = darkBlue,
                VerticalOptions = LayoutOptions.Center
            });
            answersLayout.Children.Add(answerNoLayout);
            formGrid.Children.Add(answersLayout, 0, 1);

            var noteLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSmall,
                Text = Translate("lblNotifyNote"),
                TextColor = darkBlue
            };
            formGrid.Children.Add(noteLabel, 0, 2);

            var titleCaptionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSmall,
                Text = Translate("lblTitle"),
                TextColor = darkBlue
            };
            formGrid.Children.Add(titleCaptionLabel, 0, 3);

            entTitle = new Entry
            {
                BackgroundColor = Color.White,
                Placeholder = Translate("lblTitle")
            };
            entTitle.SetBinding(Entry.TextProperty, new Binding("Title.Value", BindingMode.TwoWay));
            var validateTitleBehavior = new EventToCommandBehavior();
            validateTitleBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ValidateTitleCommand"));
            validateTitleBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            entTitle.Behaviors.Add(validateTitleBehavior);
            var invalidTitleTrigger = new DataTrigger(typeof(Entry))
            {
                Binding = new Binding("Title.IsValid"),
                Value = "False"
            };
            invalidTitleTrigger.Setters.Add(new Setter
            {
                Property = LineColorBehavior.LineColorProperty,
                Value = GetResource<object>("p_Red")
            });
            entTitle.Triggers.Add(invalidTitleTrigger);
            formGrid.Children.Add(entTitle, 0, 4);

            var titleErrorLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = orange
            };
            titleErrorLabel.SetBinding(Label.TextProperty, new Binding("Title.Errors", converter: GetResource<IValueConverter>("FirstValidationErrorConverter")));
            formGrid.Children.Add(titleErrorLabel, 0, 5);

            var messageCaptionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSmall,
                Text = Translate("lblMessage"),
                TextColor = darkBlue
            };
            formGrid.Children.Add(messageCaptionLabel, 0, 6);

            var messageLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            edtMessage = new CustomAutoSizeEditor
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = Translate("lblMessage"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            edtMessage.SetValue(CustomAutoSizeEditor.AutoSizeMaximumHeightProperty, 200d);
            edtMessage.SetValue(CustomAutoSizeEditor.AutoSizeMinimumHeightProperty, 130d);
            edtMessage.SetBinding(Editor.TextProperty, new Binding("Message.Value", BindingMode.TwoWay));
            messageLayout.Children.Add(edtMessage);
            formGrid.Children.Add(messageLayout, 0, 7);

            var messageErrorLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = orange
            };
            messageErrorLabel.SetBinding(Label.TextProperty, new Binding("Message.Errors", converter: GetResource<IValueConverter>("FirstValidationErrorConverter")));
            formGrid.Children.Add(messageErrorLabel, 0, 8);

            var imageLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End
            };
            imageCreate = new FFImageLoading.Forms.CachedImage
            {
                HeightRequest = 40,
                Source = "gallery.png",
                WidthRequest = 40
            };
            imageLayout.Children.Add(imageCreate);
            hasImageCreate = new Image
            {
                IsVisible = false,
                Source = "remove.png"
            };
            imageLayout.Children.Add(hasImageCreate);
            var selectImageLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = Translate("btnSelectImage"),
                TextColor = darkBlue,
                VerticalOptions = LayoutOptions.Center
            };
            var selectImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            selectImageTap.Tapped += UploadImage_Tapped;
            selectImageLabel.GestureRecognizers.Add(selectImageTap);
            imageLayout.Children.Add(selectImageLabel);
            imgDeleteImage = new Image
            {
                HeightRequest = 40,
                IsVisible = false,
                Source = "remove.png",
                WidthRequest = 40
            };
            var deleteImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteImageTap.Tapped += TapGestureRecognizer_Tapped;
            imgDeleteImage.GestureRecognizers.Add(deleteImageTap);
            imageLayout.Children.Add(imgDeleteImage);
            formGrid.Children.Add(imageLayout, 0, 9);

            var createButton = new Button
            {
                BackgroundColor = darkBlue,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Translate("btnCreateNofity"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };
            createButton.Clicked += Create_Clicked;
            createButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Succesful", converter: GetResource<IValueConverter>("NegativeConverter")));
            formGrid.Children.Add(createButton, 0, 10);

            lblMessageError = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = orange,
                VerticalOptions = LayoutOptions.End
            };
            formGrid.Children.Add(lblMessageError, 0, 11);

            MainContent = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = formGrid
            };

            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = darkBlue
            };

            var popupGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 20),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(110) },
                    new RowDefinition { Height = new GridLength(25) },
                    new RowDefinition { Height = new GridLength(50) }
                }
            };

            var popupHeader = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = GetResource<Color>("p_Yellow")
            };
            popupHeader.Children.Add(new Image
            {
                HeightRequest = 100,
                Source = "assistance.png",
                WidthRequest = 100
            });
            popupGrid.Children.Add(popupHeader, 0, 0);

            var popupMessageLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            popupMessageLayout.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("MessageNotificationCreatedOk")
            });
            popupGrid.Children.Add(popupMessageLayout, 0, 1);

            var popupButtonGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50) }
                }
            };
            var closeButton = new Button
            {
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = darkBlue,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("btnClose"),
                TextColor = Color.White,
                WidthRequest = 120
            };
            closeButton.Clicked += OnClose_Clicked;
            popupButtonGrid.Children.Add(closeButton, 0, 0);
            popupGrid.Children.Add(popupButtonGrid, 0, 2);

            var popupLayout = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            popupLayout.Children.Add(popupGrid);

            popupNotificationCreated = new ContentView
            {
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.FromHex("#C0808080"),
                IsVisible = false,
                Content = popupLayout
            };
            AbsoluteLayout.SetLayoutBounds(popupNotificationCreated, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(popupNotificationCreated, AbsoluteLayoutFlags.All);

            var rootGrid = new Grid();
            rootGrid.Children.Add(MainContent, 0, 0);
            rootGrid.Children.Add(activityIndicator);
            rootGrid.Children.Add(popupNotificationCreated);

            Content = rootGrid;
        }

        private static T GetResource<T>(string key)
        {
            // The cast throws if the stored value is not a T.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Uses the translation markup extension directly from code, passing no service
            // provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
