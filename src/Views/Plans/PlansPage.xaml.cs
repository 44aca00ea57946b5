using zenvevan.Core;
using zenvevan.Models;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.DetailPlan;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Plans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlansPage : BaseContentPage
    {
        // Set private fields of the properties.
        private ActivePlansViewModel plansViewModel;

        // initialize set and get the properties from entities.
        private ActivePlansViewModel PlansViewModel
        { 
            get
            {
                return this.plansViewModel;
            }

            set
            {
                if (Equals(plansViewModel, value))
                {
                    return;
                }

                // Skipping equal values stops a repeated assignment from raising a second property
                // change.
                plansViewModel = value;

                // The name raised is "plansViewModel", so only bindings to that exact name are
                // notified.
                OnPropertyChanged("plansViewModel");
            }
        }

        /// <summary>
        /// Null when the app's MainPage is not a MainPage; the navigation handlers below then fail.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public PlansPage()
        {
            InitializeComponent();

            // To force to refresh OnAppearing
            this.ForceRefreshOnAppearing = true;

            // Each pull builds a new view model and rebinds the page instead of updating the old
            // one.
            ListPlans.RefreshCommand = new Command(async () =>
            {
                await LoadPlans();
                // Runs only after LoadPlans finishes, so the pull-to-refresh spinner stays visible
                // until the new list is bound.
                ListPlans.IsRefreshing = false;
            });
        }

        protected override async Task DoInitialize()
        {
            //Activate activity Indicator
            activityIndicator.IsRunning = true;


            //Fuction to load plans.
            await LoadPlans();


            //Deactivate activity Indicator
            activityIndicator.IsRunning = false;
        }

        private async Task LoadPlans()
        {
            //Create the instance of the plans
            PlanServices plan = new PlanServices();

            // Initialize Entities
            this.PlansViewModel = new ActivePlansViewModel();


            //Retreives the Active Plans
            this.PlansViewModel.Plan = await plan.GetActivePlansAsync();
            // PlanToShow starts as the full list; the search can then narrow it without losing
            // Plan.
            this.PlansViewModel.PlanToShow = this.PlansViewModel.Plan;


            // Bind the list of plan to ListView
            this.BindingContext = this.PlansViewModel;

            // Set after BindingContext so bindings on PageItemType are already attached when it
            // changes.
            this.PlansViewModel.PageItemType = 2;
        }


        /// <summary>
        /// Activate the search bar on the Plans page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearch_Tapped(object sender, EventArgs e)
        {
            // Each tap toggles the bar, so a second tap hides it.
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        /// <summary>
        /// Send to details page the active plan.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnViewDetails_Clicked(object sender, EventArgs e)
        {
            //convert object to button
            var button = ((Button)sender);
            //convert bindingContext to interger
            var activePlanId = (int)button.BindingContext;

            //Then close the menu before navigating to page
            RootPage.IsPresented = false;

            //Go for the DetailPlanPage.
            await RootPage.Detail.Navigation.PushAsync(new DetailActivePlanPage(activePlanId));
            
        }

        /// <summary>
        /// SendDetail Page to the main menu page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewPlans_Tapped(object sender, EventArgs e)
        {
             //Get the Master page
            var masterPage = (MenuPage)RootPage.Master;
            // The cast throws if Master is not a MenuPage.
            masterPage.NavigateTo(MenuItemType.Home);
        }

        /// <summary>
        /// Send plans for the completed page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewCompletedPlans_Tapped(object sender, EventArgs e)
        {
            //Get the Master page
            var masterPage = (MenuPage)RootPage.Master;
            masterPage.NavigateTo(MenuItemType.CompletedPlans);
        }

        /// <summary>
        /// To view the selected plans from item ListView.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListPlans_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again; it also raises
            // ItemSelected once more with a null item.
            ListPlans.SelectedItem = null;
        }
    }
}
