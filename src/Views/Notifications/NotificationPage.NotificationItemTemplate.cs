/*
 * Builds the row template for the notification list: one card per item, bound to the item's Code,
 * Title, Id, HasImage, ImageUrl and Message. A factory delegate creates fresh controls for each
 * cell and lays them out in a three-row grid: an edit link, then a title beside a send button,
 * then an optional round image beside the message. Colours and the title line limit come from
 * GetResource, which checks the page's resources before the application's. Taps go to the page's
 * EditNotify_Tapped and SendNotify_Tapped handlers.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Core.Helpers;
using zenvevan.ViewModels;
using zenvevan.Views.Notifications;
using zenvevan.Views.Base;
using static zenvevan.ViewModels.Base.ViewModelBase;

namespace zenvevan.Views.Notifications
{
    public partial class NotificationPage : BaseContentPage
    {
        private DataTemplate CreateNotificationItemTemplate()
        {
            // The delegate runs each time the list needs a new cell, so every cell gets its own
            // controls and gesture recognizers, all wired to the same two page handlers.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var card = new Frame
                {
                    Margin = new Thickness(10, 10, 10, 0),
                    Padding = new Thickness(10),
                    CornerRadius = 10f,
                    HasShadow = false
                };

                // The rows have fixed heights of 15, 40 and 60, so a card does not grow with
                // longer titles or messages; the labels truncate overflowing text instead.
                var grid = new Grid { Padding = new Thickness(0) };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

                // Edit link
                var editLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(editLayout, 0);

                var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Binding the recognizer's own BindingContext to Code means the recognizer passed
                // to the Tapped handler as sender carries only the item's Code, not the whole
                // item.
                editTap.SetBinding(BindableObject.BindingContextProperty, "Code");
                editTap.Tapped += EditNotify_Tapped;
                editLayout.GestureRecognizers.Add(editTap);

                var editLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Text = Translate("lblEdit"),
                    TextColor = (Color)GetResource("p_DarkBlue"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                editLayout.Children.Add(editLabel);

                var editImage = new Image
                {
                    HeightRequest = 15d,
                    Source = "edit.png",
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 15d
                };
                editLayout.Children.Add(editImage);
                grid.Children.Add(editLayout);

                // Title and send button
                var titleLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetRow(titleLayout, 1);

                var titleGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
                // The star column takes whatever width is left after the fixed 90-unit send
                // column, so on a 300-wide grid the title gets 210 before column spacing.
                titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

                var titleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = (int)GetResource("maxLines"),
                    TextColor = (Color)GetResource("p_DarkBlue")
                };
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty, "Title");
                titleGrid.Children.Add(titleLabel);

                var sendFrame = new Frame
                {
                    Padding = new Thickness(2),
                    BackgroundColor = (Color)GetResource("p_Green"),
                    CornerRadius = 10f,
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(sendFrame, 1);

                var sendTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // This works like the edit link, but here the sender's BindingContext is the
                // item's Id.
                sendTap.SetBinding(BindableObject.BindingContextProperty, "Id");
                sendTap.Tapped += SendNotify_Tapped;
                sendFrame.GestureRecognizers.Add(sendTap);

                var sendLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var sendImage = new Image
                {
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = "send_white.png",
                    WidthRequest = 20d
                };
                sendLayout.Children.Add(sendImage);

                var sendLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.End,
                    Text = Translate("lblSend"),
                    TextColor = (Color)GetResource("p_LightGray")
                };
                sendLayout.Children.Add(sendLabel);

                sendFrame.Content = sendLayout;
                titleGrid.Children.Add(sendFrame);
                titleLayout.Children.Add(titleGrid);
                grid.Children.Add(titleLayout);

                // Image and message
                var messageLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(messageLayout, 2);

                var notificationImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 45d,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 45d
                };
                // When HasImage is false the image is hidden, and the horizontal stack then gives
                // the message the full row width.
                notificationImage.SetBinding(VisualElement.IsVisibleProperty, "HasImage");
                notificationImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
                // The image library applies the circle crop after loading, on top of AspectFit
                // inside the 45 by 45 box.
                notificationImage.Transformations.Add(new CircleTransformation());
                messageLayout.Children.Add(notificationImage);

                var messageLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3
                };
                messageLabel.SetBinding(Label.TextProperty, "Message");
                messageLayout.Children.Add(messageLabel);
                grid.Children.Add(messageLayout);

                card.Content = grid;
                // The card is the cell's only view; with 10-unit top and side margins and no
                // bottom margin, neighbouring cards end up 10 apart.
                cell.View = card;
                return cell;
            });
        }

        /// <summary>
        /// Looks up a resource by key in the page dictionary first, so a page entry overrides an
        /// application entry with the same key. It returns null when neither dictionary has the
        /// key, or when no application is current and the page lacks it.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
