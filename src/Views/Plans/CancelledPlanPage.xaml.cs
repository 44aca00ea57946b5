/*
 * Shows the cancelled plans in a list that can be filtered by a date range and opened for details.
 * Both DoInitialize and pull-to-refresh run LoadPlans, which fetches the plans, takes the date
 * range from their cancel times, fills the view model, binds it and sets up the date pickers.
 * Changing either picker stores the new bound in the view model and runs its "Search" command. The
 * details button pushes a detail page, and any failure on that path shows the error popup.
 */
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Resources;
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
    public partial class CancelledPlanPage : BaseContentPage
    {
        #region Fields
        private ContentView MainContent;
        private SearchBar SearchBar;
        private DatePicker startDate;
        private DatePicker endDate;
        private ListView ListPlans;
        private ActivityIndicator activityIndicator;
        private ContentView PopupError;
        private Label lblErrorMessage;
        private int _idPlan;
        private DateTime _startSelectedDate;
        private DateTime _endSelectedDate;
        private ActivePlansViewModel _plansViewModel;
        #endregion

        #region Properties
        /// <summary>
        /// Raises a change notification only when the value actually differs.
        /// </summary>
        private int IdPlan
        {
            get { return _idPlan; }
            set
            {
                if (_idPlan == value)
                {
                    return;
                }

                _idPlan = value;
                OnPropertyChanged(nameof(IdPlan));
            }
        }

        private DateTime startSelectedDate
        {
            get => _startSelectedDate;
            set
            {
                if (DateTime.Equals(_startSelectedDate, value))
                {
                    return;
                }

                _startSelectedDate = value;
                OnPropertyChanged(nameof(startSelectedDate));
            }
        }

        private DateTime endSelectedDate
        {
            get => _endSelectedDate;
            set
            {
                if (DateTime.Equals(_endSelectedDate, value))
                {
                    return;
                }

                _endSelectedDate = value;
                OnPropertyChanged(nameof(endSelectedDate));
            }
        }

        /// <summary>
        /// Null when the app's main page is not a MainPage. OnViewDetails_Clicked would then throw
        /// inside its try, and the error popup appears.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        private ActivePlansViewModel plansViewModel
        {
            get { return _plansViewModel; }
            set
            {
                if (Equals(_plansViewModel, value))
                {
                    return;
                }

                _plansViewModel = value;
                OnPropertyChanged(nameof(plansViewModel));
            }
        }
        #endregion

        #region Constructors
        public CancelledPlanPage()
        {
            InitializeComponent();

            ForceRefreshOnAppearing = true;

            this.plansViewModel = new ActivePlansViewModel();

            // Reloads the plans, then clears IsRefreshing so the list's pull spinner stops.
            ListPlans.RefreshCommand = new Command(async () =>
            {
                await LoadPlans();
                ListPlans.IsRefreshing = false;
            });
        }
        #endregion

        protected override async Task DoInitialize()
        {
            activityIndicator.IsRunning = true;
            await LoadPlans();
            activityIndicator.IsRunning = false;
        }

        private async Task LoadPlans()
        {
            PlanServices plansService = new PlanServices();
            this.plansViewModel.Plan = await plansService.GetCancelledPlansAsync();

            // Sorting by CancelTime puts the earliest plan first and the latest last. For example,
            // cancel times on day 5, day 1 and day 9 give a range from day 1 to day 9.
            if (this.plansViewModel.Plan.Count > 0)
            {
                var plansCompletePlan = 
                    this.plansViewModel.Plan.OrderBy(p => p.CancelTime)
                    .ToList();
                this.startSelectedDate = plansCompletePlan.First().CancelTime.Value;
                this.endSelectedDate = plansCompletePlan.Last().CancelTime.Value;
            }
            else
            {
                // With no plans, the range collapses to the current moment at both ends.
                this.startSelectedDate = DateTime.Now;
                this.endSelectedDate = DateTime.Now;
            }

            // The shown list starts as the full list, and the view model's bounds match the
            // derived range until a picker changes.
            this.plansViewModel.PlanToShow = this.plansViewModel.Plan;
            this.plansViewModel.StartDate = this.startSelectedDate;
            this.plansViewModel.EndDate = this.endSelectedDate;
            this.plansViewModel.PageItemType = PlansPageType.CancelledPlanPage;
            // Binding happens after every view model value is set, so the page binds to a complete
            // state.
            this.BindingContext = this.plansViewModel;
            // Runs last because it reads the start and end values derived above.
            SetupDatePickers();
        }

        private void OnSearch_Tapped(object sender, EventArgs e) =>
            SearchBar.IsVisible = !SearchBar.IsVisible;

        private async void OnViewDetails_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each row's button carries that row's PlanViewModel as its BindingContext. A cast
                // failure lands in the catch.
                var selectedPlan = (PlanViewModel)((Button)sender).BindingContext;
                IdPlan = selectedPlan.Id;
                // Closes the flyout menu before the detail page is pushed onto the Detail
                // navigation stack.
                RootPage.IsPresented = false;
                await RootPage.Detail.Navigation.PushAsync(new DetailCancelledPlanPage(IdPlan, selectedPlan.Name));
            }
            catch
            {
                this.lblErrorMessage.Text = AppResources.MessageGenericError;
                this.PopupError.IsVisible = true;
            }
        }

        /// <summary>
        /// Clearing the selection stops the row from staying highlighted, so the same row can raise
        /// ItemSelected again.
        /// </summary>
        private void ListPlans_ItemSelected(object sender, SelectedItemChangedEventArgs e) =>
            ListPlans.SelectedItem = null;

        private void SetupDatePickers()
        {
            // Both pickers get the same bounds, so neither can select a day outside the loaded
            // cancel times.
            endDate.MinimumDate = startDate.MinimumDate = this.startSelectedDate;
            endDate.MaximumDate = startDate.MaximumDate = this.endSelectedDate;

            // Dates are assigned after the bounds so they fall inside them. A changed Date raises
            // DateSelected, which runs Search.
            startDate.Date = startSelectedDate;
            endDate.Date = endSelectedDate;
        }

        private void StartDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Only the start bound changes here. The end bound stays whatever the view model
            // already holds.
            this.plansViewModel.StartDate = e.NewDate;
            this.plansViewModel.Commands["Search"].Execute(null);
        }

        private void EndDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            this.plansViewModel.EndDate = e.NewDate;
            this.plansViewModel.Commands["Search"].Execute(null);
        }

        private void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            // Resets the shared service-error state and restores the generic message before hiding
            // the popup.
            Settings.HasErrorService = false;
            Settings.MessageErrorservice = string.Empty;
            this.lblErrorMessage.Text = AppResources.MessageGenericError;
            this.PopupError.IsVisible = false;
        }
    }
}
