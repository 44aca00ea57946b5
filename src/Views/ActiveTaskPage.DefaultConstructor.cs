/*
 * The page constructor loads the compiled XAML layout, then builds a data template whose factory
 * draws each item as a small dark-blue label inside a yellow, rounded, shadowless frame.
 */
using FFImageLoading.Forms;
using zenvevan.Common.Models;
using zenvevan.Common.Rest;
using zenvevan.Core.Helpers;
using zenvevan.Engines;
using zenvevan.Properties;
using zenvevan.ViewModels.Base;
using zenvevan.ViewModels.Task;
using zenvevan.Views.Base;
using zenvevan.Views.DynamicMaps;
using zenvevan.Views.Task;
using zenvevan.Views.Task.Action;
using zenvevan.Views.Task.Comment;
using zenvevan.Views.Task.Edit;
using zenvevan.Views.Task.Task;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveTaskPage : BaseContentPage
    {
        public ActiveTaskPage()
        {
            InitializeComponent();

            // The factory runs once for each item the template is applied to, so every item gets
            // its own new frame and label rather than sharing one instance.
            DataTemplate actionItemTemplate = new DataTemplate(() =>
            {
                // Resource keys are read from the application-wide dictionary; a missing key
                // throws, and the cast requires the stored value to be a Color.
                var metroFrame = new Frame()
                {
                    BackgroundColor = (Color) Application.Current.Resources["p_Yellow"],
                    CornerRadius = 5,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Padding = 3
                };

                var label = new Label()
                {
                    FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontMicro"],
                    TextColor = (Color)Application.Current.Resources["p_DarkBlue"],
                };

                // Path "." binds Text to the item itself, the template's binding context, rather
                // than to one of its properties.
                label.SetBinding(Label.TextProperty, new Binding { Path = "." });

                // Because the frame clips to its bounds, the label stays inside the rounded
                // corners.
                metroFrame.Content = label;
                return metroFrame;
            });
        }
    }
}
