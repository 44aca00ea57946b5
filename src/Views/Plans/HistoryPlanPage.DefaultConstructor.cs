/*
 * Loads the page's XAML, keeps content inside the iOS safe area, and tints the main content's
 * background.
 */
using zenvevan.Core.Interfaces;
using zenvevan.Models;
using zenvevan.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    public partial class HistoryPlanPage : Base.BaseContentPage
    {
        public HistoryPlanPage()
        {
            // Must run first, because MainContent is created by the XAML load and would still be
            // null before it.
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            MainContent.BackgroundColor = Color.FromHex("#dfe6e9");
        }
    }
}
