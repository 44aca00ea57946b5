/*
 * Sets up the user home page. The constructor gives the plans list its group header, task card and
 * group footer templates. DoInitialize later creates the view model, binds it and awaits its Init.
 * Footers are rounded dark-blue strips whose colour comes from FindStaticResource.
 */
using System.Threading.Tasks;
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels;
using zenvevan.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserHomePage : Base.BaseContentPage
    {

        public UserHomePage()
        {
            InitializeComponent();
            lvwPlans.GroupHeaderTemplate = CreatePlanGroupTemplate();
            // Each task card's template gets this page as its root.
            lvwPlans.ItemTemplate = new DataTemplate(new TaskCardTemplate { root = this }.LoadDataTemplate);
            lvwPlans.GroupFooterTemplate = GroupFooterTemplate;
        }

        protected override async Task DoInitialize()
        {
            var userHomeViewModel = new UserHomeViewModel(new PlanServices(), Navigation);
            // The view model is bound before Init runs, so bindings see the data it loads.
            BindingContext = userHomeViewModel;
            await userHomeViewModel.Init();
        }

        /// <summary>
        /// A new DataTemplate is built on every read; the constructor reads it once.
        /// </summary>
        private DataTemplate GroupFooterTemplate => new DataTemplate(() => {
                var grid = new XFExpandableListView.Cells.ExpandableGroupView();
                // The corners "0,0,15,15" round only the bottom-left and bottom-right, so the
                // strip closes the group's box below.
                var box = new Xamarin.Forms.PancakeView.PancakeView() {
                            Margin = new Thickness(20, 0, 20, 15),
                            BackgroundColor = (Color)FindStaticResource("p_DarkBlue"),
                            CornerRadius = (CornerRadius)new CornerRadiusTypeConverter().ConvertFromInvariantString("0,0,15,15"),
                            HeightRequest = 15
                        };
                        grid.Content = box;
                return grid;
            });

        private object FindStaticResource(string key)
        {
            // A key in the page's resources wins. Otherwise the application's dictionary indexer
            // is used, and it throws if the key is missing.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
