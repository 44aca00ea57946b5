/*
 * Shows the user's inactive plans and lets them open a plan's details, activate a plan, or jump to
 * other menu sections. Plans come from PlanServices, are wrapped in a new PlansViewModel and
 * become the page's BindingContext. This load runs on first initialization, on pull-to-refresh and
 * after the result popup is closed. Activation takes several calls: toggling a card's switch on
 * stores the plan id and the switch, then shows a confirmation popup. OK sends that id to the
 * service, while Cancel turns the stored switch back off. Success and failure messages both go
 * through lblErrorMessage and PopupError, and closing that popup clears the error state kept in
 * Settings.
 */
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.ViewModels;
using zenvevan.Views.DetailPlan;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Settings = zenvevan.Core.Helpers.Settings;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : Views.Base.BaseContentPage
    {
        int idPlan;
        int IdPlan { get => idPlan; set { if (idPlan == value) return; idPlan = value; OnPropertyChanged(); } }

        Switch switchActivate;
        Switch SwitchActivate { get => switchActivate; set { if (Equals(switchActivate, value)) return; switchActivate = value; OnPropertyChanged(); } }

        PlansViewModel _plansViewModel;
        PlansViewModel plansViewModel { get => _plansViewModel; set { if (Equals(_plansViewModel, value)) return; _plansViewModel = value; OnPropertyChanged(); } }

        MainPage RootPage => Application.Current.MainPage as MainPage;
        public HomePage()
        {
            InitializeComponent();
            // Each card built from this template is handed this page as root.
            ListPlans.ItemTemplate = new DataTemplate(new PlanCardTemplate { root = this }.LoadDataTemplate);

            ForceRefreshOnAppearing = true;

            // After the reload IsRefreshing is cleared, otherwise the pull-to-refresh spinner
            // would keep turning.
            ListPlans.RefreshCommand = new Command(async () =>
            {
                await LoadPlans();
                ListPlans.IsRefreshing = false;
            });
        }
        protected override async Task DoInitialize()
        {
            activityIndicator.IsRunning = true;
            await LoadPlans();
            activityIndicator.IsRunning = false;
        }
        /// <summary>
        /// Each call builds a new view model, and PlanToShow starts as the same list as Plan.
        /// </summary>
        private async Task LoadPlans()
        {
            PlanServices planServices = new PlanServices();
            plansViewModel= new PlansViewModel()
            {
                Plan = await planServices.GetInactivePlans()
            };

           plansViewModel.PlanToShow = plansViewModel.Plan;

            // BindingContext is set last, so bindings only ever see a fully filled view model.
            BindingContext = plansViewModel;
        }
        void OnSearch_Tapped(object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }
        async void OnViewDetails_Clicked(object sender, EventArgs e)
        {
            try
            {
                var cell = sender as Button;
                // The button's BindingContext is the plan of its card; a null or non-plan context
                // throws, and the catch shows the generic error popup.
                Models.Plans plan = (Models.Plans)cell.BindingContext;
                IdPlan = plan.Id;
                // The flyout is closed before the details page is pushed onto the detail page's
                // navigation stack.
                RootPage.IsPresented = false;
                await RootPage.Detail.Navigation.PushAsync(new DetailInactivePlanPage(IdPlan, plan.Name));
            }
            catch
            {
                lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
                PopupError.IsVisible = true;
            }
            
        }

        void ActivePlan_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The switch is kept so Cancel can turn this same switch back off.
                SwitchActivate = sender as Switch;

                // Only switching on opens the confirmation; switching off leaves IdPlan and the
                // popups untouched.
                if (SwitchActivate.IsToggled)
                {
                    IdPlan = ((Models.Plans)SwitchActivate.BindingContext).Id;

                    btnOkActivePlan.IsEnabled = true;
                    btnCancelActivePlan.IsEnabled = true;
                    popupLoadingView.IsVisible = true;
                }                
            }
            catch (Exception)
            {
                // A failed lookup resets IdPlan to 0, and OK then does nothing because it needs
                // IdPlan > 0.
                IdPlan = 0;
            }
        }

        async void OnOkActivated_Clicked(object sender, EventArgs e)
        {
            if (IdPlan > 0)
            {
                popupLoadingView.IsVisible = false;

                activityIndicator.IsRunning = true;
                // Both buttons stay disabled while the request runs, so the same plan can't be
                // activated twice.
                btnOkActivePlan.IsEnabled = false;
                btnCancelActivePlan.IsEnabled = false;

                var planServices = new PlanServices();
                bool result = await planServices.ActivatePlan(IdPlan);

                if (result)
                {
                    popupLoadingView.IsVisible = false;
                    lblErrorMessage.Text = zenvevan.Resources.AppResources.planActivatedSucesful;
                }
                else
                {
                    popupLoadingView.IsVisible = false;
                    if (Settings.HasErrorService)
                    {
                        // Surrounding quotes are stripped from the service message, so "\"Plan
                        // expired\"" becomes Plan expired.
                        lblErrorMessage.Text = Settings.MessageErrorservice.TrimStart('\"').TrimEnd('\"');
                    }
                }
                activityIndicator.IsRunning = false;
                // The popup is shown after every request, whether it succeeded or failed.
                PopupError.IsVisible = true;
            }
        }
        void OnCancelActivated_Clicked(object sender, EventArgs e)
        {
            popupLoadingView.IsVisible = false;
            // Turning the switch off raises Toggled again, but the off state changes nothing
            // there.
            SwitchActivate.IsToggled = false;
            popupLoadingView.IsVisible = false;
        }
        async void ViewActivePlans_Tapped(object sender, EventArgs e)
        {
            ((MenuPage)RootPage.Master).NavigateTo(MenuItemType.Plans);
        }
        async void ViewCompletedPlans_Tapped(object sender, EventArgs e)
        {
            ((MenuPage)RootPage.Master).NavigateTo(MenuItemType.CompletedPlans);
        }

        void ListPlans_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps no card highlighted, so the same card can be tapped
            // again.
            ListPlans.SelectedItem = null;
        }

        async void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            // The error flags and the label are reset, so the next popup starts from the generic
            // message, and the reload then shows any activation.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice= string.Empty;
            lblErrorMessage.Text = zenvevan.Resources.AppResources.MessageGenericError;
            PopupError.IsVisible = false;
            await LoadPlans();
        }
    }
}
