using Xamarin.Forms;

namespace zenvevan.Views.CustomControls
{
    /// <summary>
    /// Holds a page's content and its popups; PopupIsShow tells whether a popup is shown over
    /// the content.
    /// </summary>
    public class PopContainer : ContentView
    {
        public static readonly BindableProperty PopupIsShowProperty =
            BindableProperty.Create(nameof(PopupIsShow), typeof(bool), typeof(PopContainer), false);

        public bool PopupIsShow
        {
            get { return (bool)GetValue(PopupIsShowProperty); }
            set { SetValue(PopupIsShowProperty, value); }
        }
    }
}
