/*
 * Builds the item template for notification groups: each group renders as a rounded frame holding
 * a word-wrapped label of its GroupName, whose background follows the item's IsSelected through a
 * converter resource. Tapping a frame hands the bound group to GroupSelected_Tapped. Styles and
 * the converter resolve through FindResource, which checks the page's resources before the
 * application's.
 */
using zenvevan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Notifications
{
    public partial class NotificationPage : Views.Base.BaseContentPage
        {
            private DataTemplate CreateGroupTemplate()
            {
                // The factory runs for each rendered item, so every group gets its own frame, tap
                // recognizer and label.
                return new DataTemplate(() =>
                {
                    var groupFrame = new Frame
                    {
                        Padding = new Thickness(3)
                    };
                    groupFrame.SetBinding(VisualElement.BackgroundColorProperty,
                        new Binding("IsSelected", converter: (IValueConverter)FindResource("SelectedTagColorConverter")));
                    groupFrame.CornerRadius = 5;
                    groupFrame.HasShadow = false;
                    groupFrame.IsClippedToBounds = true;

                    var groupTap = new TapGestureRecognizer();
                    // Binding to "." makes the parameter the whole group object, which the tap
                    // handler receives as its parameter.
                    groupTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    groupTap.NumberOfTapsRequired = 1;
                    groupTap.Tapped += GroupSelected_Tapped;
                    groupFrame.GestureRecognizers.Add(groupTap);

                    var groupLabel = new Label
                    {
                        FontSize = (double)FindResource("fontSmall"),
                        LineBreakMode = LineBreakMode.WordWrap
                    };
                    groupLabel.SetBinding(Label.TextProperty, "GroupName");
                    groupLabel.TextColor = (Color)FindResource("p_DarkBlue");

                    groupFrame.Content = groupLabel;
                    return groupFrame;
                });
            }

            private object FindResource(string key)
            {
                // Page-level entries win over application entries with the same key.
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                // If the key is absent here too, the dictionary indexer throws
                // KeyNotFoundException.
                return Application.Current.Resources[key];
            }
        }
}
