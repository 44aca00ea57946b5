using Xamarin.Forms;

namespace zenvevan.Views.Tasks.CompletedPlan {
    /// <summary>
    /// CompletedPlanTaskPage
    /// </summary>
    public partial class CompletedPlanTaskPage : zenvevan.Views.Base.BaseContentPage {

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(3d),
                    BackgroundColor = GetResourceColor("p_Yellow"),
                    CornerRadius = 5f,
                    HasShadow = false,
                    IsClippedToBounds = true
                };

                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                };
                label.SetBinding(Label.TextProperty, ".");
                label.TextColor = GetResourceColor("p_DarkBlue");

                frame.Content = label;
                return frame;
            });
        }

        private Color GetResourceColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
