/*
 * Lists the user's completed plans and lets them narrow the list by a date range. DoInitialize and
 * the list's pull-to-refresh both call LoadPlans, which fetches completed plans, builds a new
 * ActivePlansViewModel as the BindingContext, and fits both date pickers to the earliest and
 * latest finish times. Changing either picker copies the date into the view model and runs its
 * "Search" command. The details button pushes a detail page onto the root page's Detail navigation
 * stack, and any failure there shows the error popup, which the close button hides.
 */
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.DetailPlan;

namespace zenvevan.Views.Plans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletedPlanPage : BaseContentPage
    {
        #region - Returns

        int idPlan;
        private int IdPlan
        {
            set
            {
                // Change notification is raised only when the value actually differs; the other
                // backed properties below follow the same pattern.
                if (idPlan == value)
                {
                    return;
                }
                idPlan = value;
                OnPropertyChanged("IdPlan");
            }
            get
            {
                return idPlan;
            }
        }

        DateTime startDt;
        private DateTime startSelectedDate
        {
            set
            {
                if (startDt == value)
                {
                    return;
                }
                startDt = value;
                OnPropertyChanged("startSelectedDate");
            }
            get
            {
                return startDt;
            }
        }

        DateTime endDt;
        private DateTime endSelectedDate
        {
            set
            {
                if (endDt == value)
                {
                    return;
                }
                endDt = value;
                OnPropertyChanged("endSelectedDate");
            }
            get
            {
                return endDt;
            }
        }
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        ActivePlansViewModel plansVM;
        private ActivePlansViewModel plansViewModel
        {
            set
            {
                if (object.Equals(plansVM, value))
                {
                    return;
                }
                plansVM = value;
                OnPropertyChanged("plansViewModel");
            }
            get
            {
                return plansVM;
            }
        }
        #endregion
        public CompletedPlanPage()
        {
            InitializeComponent();
            // Each list row's cell is created in code by CreatePlanCell rather than declared in
            // XAML.
            ListPlans.ItemTemplate = new DataTemplate(CreatePlanCell);
            ForceRefreshOnAppearing = true;

            plansViewModel = new ActivePlansViewModel();

            // After reloading, IsRefreshing is cleared so the list's pull-to-refresh spinner
            // stops.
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

        private async Task LoadPlans()
        {
            // A fresh view model replaces the old one on every load, so any date range or search
            // state from a previous load is discarded.
            plansViewModel = new ActivePlansViewModel();
            PlanServices planServices = new PlanServices();

            plansViewModel.Plan = await planServices.GetCompletedPlansAsync();
            if (plansViewModel.Plan.Count > 0)
            {
                // Sorting ascending by FinishTime gives the picker bounds: finish times on day 3,
                // day 1 and day 9 give a start of day 1 and an end of day 9.
                var listFinished = plansViewModel.Plan.OrderBy(p => p.FinishTime).ToList();
                startSelectedDate = listFinished.First().FinishTime.Value;
                endSelectedDate = listFinished.Last().FinishTime.Value;
            }
            else
            {
                // With no completed plans, both bounds collapse to the current moment, so the
                // pickers allow only today.
                startSelectedDate = DateTime.Now;
                endSelectedDate = DateTime.Now;
            }

            // The list initially shows every fetched plan, and the filter starts at the full
            // range.
            plansViewModel.PlanToShow = plansViewModel.Plan;
            plansViewModel.StartDate = startSelectedDate;
            plansViewModel.EndDate = endSelectedDate;
            plansViewModel.PageItemType = 5;
            // The view model is fully populated before it becomes the BindingContext.
            BindingContext = plansViewModel;

            SetupDatePickers();
        }

        private void OnSearch_Tapped(object sender, EventArgs e)
        {
            SearchBar.IsVisible = !SearchBar.IsVisible;
        }

        private async void OnViewDetails_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button's BindingContext is the row's PlanViewModel; if the cast fails or
                // navigation throws, the catch shows the generic error popup.
                var planSelected = (PlanViewModel)((Button)sender).BindingContext;
                IdPlan = planSelected.Id;
                // The side menu is closed before the detail page is pushed.
                RootPage.IsPresented = false;
                await RootPage.Detail.Navigation.PushAsync(new DetailCompletedPlanPage(IdPlan, planSelected.Name));
            }
            catch
            {
                lblErrorMessage.Text = AppResources.MessageGenericError;
                PopupError.IsVisible = true;
            }
        }

        private void ViewPlans_Tapped(object sender, EventArgs e)
        {
            ((MenuPage)RootPage.Master).NavigateTo(MenuItemType.Home);
        }

        private void ViewActivePlans_Tapped(object sender, EventArgs e)
        {
            ((MenuPage)RootPage.Master).NavigateTo(MenuItemType.Plans);
        }

        private void ListPlans_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps a tapped row from staying highlighted; viewing details
            // is done through the row's button instead.
            ListPlans.SelectedItem = null;
        }

        void SetupDatePickers()
        {
            // The minimum and maximum are set before Date, so each assigned date already falls
            // inside the allowed range.
            endDate.MinimumDate = startDate.MinimumDate = startSelectedDate;
            endDate.MaximumDate = startDate.MaximumDate = endSelectedDate;
            startDate.Date = startSelectedDate;
            endDate.Date = endSelectedDate;
        }
        private void StartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The new start date is stored before Search runs, so the command sees the updated
            // range.
            plansViewModel.StartDate = e.NewDate;
            plansViewModel.Commands["Search"].Execute(null);
        }

        private void EndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            plansViewModel.EndDate = e.NewDate;
            plansViewModel.Commands["Search"].Execute(null);
        }

        private void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            // Clears the stored service-error flag and message, then resets the label to the
            // generic text for the next error.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;

            lblErrorMessage.Text = AppResources.MessageGenericError;
            PopupError.IsVisible = false;
        }
    }
}
