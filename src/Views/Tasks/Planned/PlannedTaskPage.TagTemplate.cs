/*
 * Builds the visual for one tag: a small yellow rounded frame holding a label whose text shows the
 * bound item itself, with font size and colours taken from application-wide resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using MvvmHelpers;
using SkiaSharp;
using Microcharts.Forms;
using Microcharts;
using System.Net.Http.Headers;
using System.Net.Http;
using Xamarin.Essentials;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Core;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace zenvevan.Views.Tasks.Planned
{
    public partial class PlannedTaskPage : BaseContentPage
    {

        object LoadDataTemplate()
        {
            // Each resource lookup is cast directly, so a missing key or a value of another type
            // fails at runtime.
            var label = new Label
            {
                FontSize = (double)Application.Current.Resources["fontMicro"],
                TextColor = (Color)Application.Current.Resources["p_DarkBlue"],
            };
            // The path "." binds to the whole binding context, so each item's own text value
            // appears as the label text.
            label.SetBinding(Label.TextProperty, ".");

            return new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["p_Yellow"],
                CornerRadius = 5,
                Padding = new Thickness(3),
                Content = label
            };
        }
    }
}
