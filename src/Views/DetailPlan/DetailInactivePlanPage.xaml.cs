/*
 * Xamarin.Forms page that shows an inactive plan's tasks and lets the user switch between the
 * automated and non-automated lists, filter them by tag, and activate the plan. The constructor
 * binds the page to an InactivePlanViewModel holding only the name, then DoInitialize, each list
 * button and pull-to-refresh fill it through LoadPlan. Toggling the switch on opens a confirmation
 * popup, and OK runs ActivatePlan on the main thread. ActivatePlan reports success or failure
 * through PopupError, whose post-close action leaves the page only after a successful activation.
 * isAutomated and SwitchActivate are shared state linking these handlers.
 */
using zenvevan.Resources;
using zenvevan.Core.Helpers;
using zenvevan.Views.Base;
using zenvevan.Views.CustomControls;
using zenvevan.Models;
using zenvevan.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Settings;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Core;
using zenvevan.Views.Tasks.Planned;
using zenvevan.Views.Documents;
using zenvevan.Views.Plans;
using Xamarin.Essentials;

namespace zenvevan.Views.DetailPlan
{
    /// <summary>
    /// show a inactive plan
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailInactivePlanPage : BaseContentPage
    {
        /// <summary>
        /// Used here for the network check before opening history; ActivatePlan creates its own
        /// local PlanServices instance.
        /// </summary>
        private PlanServices planServices;
        /// <summary>
        /// Binding context of the page; holds both task lists, the list currently shown
        /// (TasksToShow) and the tag chips.
        /// </summary>
        private InactivePlanViewModel Plan;

        /// <summary>
        /// True while the automated list is shown; TagFilter_Tapped uses it to decide which full
        /// list the tag filter applies to.
        /// </summary>
        private bool isAutomated = true;
        /// <summary>
        /// Set only after a successful activation and read by PopupError.PostCloseAction to pop the
        /// page.
        /// </summary>
        private bool planActivated;
        /// <summary>
        /// Background of the tab button that is not selected; the selected one is painted white.
        /// </summary>
        private readonly Color p_LightGray;
        private int planId;
        /// <summary>
        /// Switch captured in ActivePlan_Toggled; CloseModals and ActivatePlan dereference it, so
        /// they expect a toggle to have happened first.
        /// </summary>
        private Switch _switchActivate;

        public void DescriptionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            PopupDescription.IsVisible = true;
        }

        private MainPage RootPage
        {
            get
            {
                // Yields null when the main page is not a MainPage, and the navigation handlers
                // that use RootPage would then throw.
                return Application.Current.MainPage as MainPage;
            }
        }

        private Switch SwitchActivate
        {
            get
            {
                return _switchActivate;
            }
            set
            {
                // Skips reassignment of the same instance so no redundant property change is
                // raised.
                if (Equals(_switchActivate, value))
                    return;
                _switchActivate = value;
                OnPropertyChanged(nameof(SwitchActivate));
            }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="planId">plan identifier</param>
        /// <param name="planName">name of plan (used in page title)</param>
        public DetailInactivePlanPage(int planId, string planName)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(slyTags, CreateTagTemplate());
            // Each task card gets the list view and this page as parent values, plus a reference
            // to this page as root.
            lvwTasks.ItemTemplate = new DataTemplate(new TaskCardTemplate { root = this, parentValues = new object[] { lvwTasks, this } }.LoadDataTemplate);
            NavigationPage.SetBackButtonTitle(this, "");
            ForceRefreshOnAppearing = true;
            p_LightGray = (Color)Application.Current.Resources["p_LightGray"];

            planServices = new PlanServices();
            // Only the name is set here so the bound title shows before LoadPlan fills in the
            // rest.
            Plan = new InactivePlanViewModel
            {
                Name = planName
            };

            BindingContext = Plan;
            this.planId = planId;
            // Both list buttons start disabled; nothing in this constructor enables them.
            btnAutomatedTask.IsEnabled = false;
            btnNonAutomatedTask.IsEnabled = false;

            #region setup the List View Tasks Refresh
            // The parameterless CanExecute blocks a new refresh while one is running or the page
            // is busy; IsRefreshing is cleared after LoadPlan returns.
            taskListRefresh.Command = new Command(async () =>
            {
                taskListRefresh.IsRefreshing = true;
                await LoadPlan(planId);
                taskListRefresh.IsRefreshing = false;
            }, CanExecute);
            #endregion

            // After the result popup closes, the page is popped only if activation succeeded;
            // after a failure the user stays here.
            PopupError.PostCloseAction = async () => {
                if (planActivated)
                    await Navigation.PopAsync();
            };

        }

        protected override async Task DoInitialize()
        {
            await LoadPlan(planId);
        }

        #region Private methods
        /// <summary>
        /// Show the inactive plans automated tasks
        /// </summary>
        private async void BtnAutomatedTask_Clicked(object sender, EventArgs e)
        {
            ShowIndicator(true);

            try
            {
                await LoadPlan(planId);
                btnAutomatedTask.BackgroundColor = Color.White;
                btnNonAutomatedTask.BackgroundColor = p_LightGray;

                //Tasks Filter
                Plan.Tags = Plan.AutomatedTasks.Select(t => t.TagList).SelectMany(l => l).Distinct()
                     .Select(t => new Tag { TagName = t, IsSelected = false }).OrderBy(t=>t.TagName).ToList();
                lblTagsFilter.IsVisible = Plan.Tags.Count == 0 ? false : true;

                // Showing the whole list and setting isAutomated makes later tag taps filter the
                // automated tasks.
                Plan.TasksToShow = Plan.AutomatedTasks;
                isAutomated = true;

                ShowIndicator(false);
            }
            catch (Exception)
            {
                ShowIndicator(false);
                await this.DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);

            }
        }

        /// <summary>
        /// Show the inactive plans non automated tasks
        /// </summary>
        private async void BtnNonAutomatedTask_Clicked(object sender, EventArgs e)
        {
            ShowIndicator(true);

            try
            {
                await LoadPlan(planId);
                btnAutomatedTask.BackgroundColor = p_LightGray;
                btnNonAutomatedTask.BackgroundColor = Color.White;

                //Tasks Filter
                Plan.Tags = Plan.NonAutomatedTasks.Select(t => t.TagList).SelectMany(l => l).Distinct()
                     .Select(t => new Tag { TagName = t, IsSelected = false }).OrderBy(t => t.TagName).ToList();
                lblTagsFilter.IsVisible = Plan.Tags.Count == 0 ? false : true;

                Plan.TasksToShow = Plan.NonAutomatedTasks;
                isAutomated = false;

                ShowIndicator(false);
            }
            catch (Exception)
            {
                ShowIndicator(false);
                // Resets the resource culture from Settings before the error strings are read, so
                // the alert uses the configured language.
                AppResources.Culture = Settings.CultureInfo;
                await this.DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);

            }

        }

        /// <summary>
        /// Filter task by the tag selected 
        /// </summary>
        private void TagFilter_Tapped(object sender, EventArgs e)
        {
            // The tapped label's text is the tag name, matched with an exact, case-sensitive
            // Equals.
            var tagName = ((Label)sender).Text;//sender is a label
            //change color of tag and select the tag
            var item = Plan.Tags.Where(t => t.TagName.Equals(tagName)).FirstOrDefault();
            // The tag is removed, flipped and re-added, then Tags is replaced by a new sorted
            // list, which also moves the re-added tag back from the end to its place by name.
            Plan.Tags.Remove(item);
            item.IsSelected = !item.IsSelected;
            Plan.Tags.Add(item);
            Plan.Tags = Plan.Tags.OrderBy(t => t.TagName).ToList();

            //filter only the tasks that contains the selected tag
            if (Plan.Tags.Where(t => t.IsSelected).Count() > 0)
            {
                List<string> tagSelectedList = Plan.Tags.Where(t => t.IsSelected).Select(t => t.TagName).ToList();
                Plan.TasksToShow = isAutomated ? Plan.AutomatedTasks.Where(t => t.TagList.Intersect(tagSelectedList).Any()).ToList() : Plan.NonAutomatedTasks.Where(t => t.TagList.Intersect(tagSelectedList).Any()).ToList();
            }
            else
            {
                Plan.TasksToShow = isAutomated ? Plan.AutomatedTasks : Plan.NonAutomatedTasks;
            }
        }


        /// <summary>
        ///Show modal confirmation for activate a plan
        /// </summary>
        private void ActivePlan_Toggled(object sender, ToggledEventArgs e)
        {
            // Stored so CloseModals and ActivatePlan can turn the switch back off later.
            SwitchActivate = (Switch)sender;
            // Only switching on opens the confirmation; switching off, including the programmatic
            // reset in CloseModals, does nothing here.
            if (SwitchActivate.IsToggled)
            {
                btnOkActivePlan.IsEnabled = true;
                btnCancelActivePlan.IsEnabled = true;
                popupLoadingView.IsVisible = true;
            }
        }

        /// <summary>
        ///Active plan
        /// </summary>
        private void OnOkActivated_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited; errors are handled by the catch inside
            // ActivatePlan.
            MainThread.InvokeOnMainThreadAsync(() => ActivatePlan());
        }

        private async Task ActivatePlan()
        {
            try
            {
                // With a plan id of zero or less nothing happens and no popup is shown.
                if (planId > 0)
                {
                    popupLoadingView.IsVisible = false;

                    ShowIndicator(true);

                    btnOkActivePlan.IsEnabled = false;
                    btnCancelActivePlan.IsEnabled = false;

                    ShowIndicator(true);

                    var planServices = new PlanServices();
                    bool resultActivePlan = false;

                    // Only selected tasks in TasksToShow are sent, so selections hidden by the
                    // current tab or tag filter are left out; with none selected the whole plan is
                    // activated.
                    if (Plan.TasksToShow.Where(t => t.IsSelected).Count() > 0)
                    {
                        resultActivePlan = await planServices.ActivatePlanWithTasksAsync(planId, Plan.TasksToShow.Where(t => t.IsSelected).Select(t => t.Id).ToList());
                    }
                    else
                    {
                        resultActivePlan = await planServices.ActivatePlan(planId);
                    }

                    ShowIndicator(false);

                    // Setting planActivated makes closing the popup below leave the page.
                    if (resultActivePlan)
                    {
                        popupLoadingView.IsVisible = false;
                        planActivated = true;
                        PopupError.Text = AppResources.planActivatedSucesful;//success
                    }
                    else
                    {
                        // On failure the switch is reset; the popup text is replaced only when
                        // Settings reports a service error, with surrounding double quotes
                        // trimmed, otherwise it keeps its previous text.
                        CloseModals();
                        SwitchActivate.IsToggled = false;

                        if (Settings.HasErrorService)
                            PopupError.Text = Settings.MessageErrorservice.TrimStart('\"').TrimEnd('\"');//Failed Network issues
                    }
                    // The popup opens for both success and failure.
                    PopupError.IsVisible = true;

                }
            }
            catch (Exception)
            {
                // An exception re-enables the confirmation buttons and resets the switch before
                // the generic alert.
                ShowIndicator(false);
                btnOkActivePlan.IsEnabled = true;
                btnCancelActivePlan.IsEnabled = true;
                CloseModals();
                await this.DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }

        }

        /// <summary>
        /// Shows indicator of Completing plan.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        private void ShowIndicator(bool show)
        {
            activityIndicator.IsRunning = show;
            activityIndicatorLayout.IsVisible = show;
        }

        /// <summary>
        /// Set the Switch Active in OFF state
        /// </summary>
        private void OnCancelActivated_Clicked(object sender, EventArgs e)
        {
            // Turning the switch back off here does not reopen the popup, since ActivePlan_Toggled
            // ignores the off state.
            CloseModals();
        }


        /// <summary>
        /// Go to detail task
        /// </summary>
        private async void ViewDetailTask_Tapped(object sender, EventArgs e)
        {
            ShowIndicator(true);

            var taskLayout = (StackLayout)sender;
            // The tapped layout's binding context is a TaskBaseViewModel; its id and name go with
            // the plan id to PlannedTaskPage.
            var taskId = ((TaskBaseViewModel)taskLayout.BindingContext).Id;
            var taskName = ((TaskBaseViewModel)taskLayout.BindingContext).Name;
            // Closes the side menu before pushing onto the detail navigation stack.
            RootPage.IsPresented = false;
            await RootPage.Detail.Navigation.PushAsync(new PlannedTaskPage(Plan.Id, taskId, taskName));

            ShowIndicator(false);
        }

        /// <summary>
        /// View Documents 
        /// </summary>
        private async void ViewDocs_Tapped(object sender, EventArgs e)
        {
            // DocumentListPage gets the plan id through Settings, so it must be stored before the
            // push.
            Settings.IdPlanForDocs = Plan.Id;
            await RootPage.Detail.Navigation.PushAsync(new DocumentListPage { Title = Plan.Name });
        }


        /// <summary>
        /// View Dashboard 
        /// </summary>
        private void ViewDashboard_TappedAsync(object sender, EventArgs e)
        {
            //close the side menu (master) to show the page content
            RootPage.IsPresented = false;
        }

        /// <summary>
        /// View Plan History 
        /// </summary>
        private async void ViewHistory_TappedAsync(object sender, EventArgs e)
        {
            // When offline, an error popup is shown instead of opening the history page.
            if (!planServices.RequestCurrentNetworkState())
            {
                PopupError.Text = AppResources.offlineMode;
                PopupError.IsVisible = true;
            }
            else
            {
                RootPage.IsPresented = false;
                await RootPage.Detail.Navigation.PushAsync(new HistoryPlanPage(planId, TypePlanDetail.InactivePlan));
            }
        }

        /// <summary>
        /// Closes the modals (Completing and switch unchecked plus disable buttons).
        /// </summary>
        protected void CloseModals()
        {
            // Hides the confirmation popup and resets the switch; the buttons keep their current
            // enabled state.
            popupLoadingView.IsVisible = false;
            SwitchActivate.IsToggled = false;
            popupLoadingView.IsVisible = false;
        }

        /// <summary>
        /// Parameterless overload needed by the Command constructor's can-execute argument.
        /// </summary>
        private bool CanExecute()
        {
            return CanExecute(null);
        }

        private bool CanExecute(object arg)
        {
            // False while a pull-to-refresh or other busy work is running.
            return (!taskListRefresh.IsRefreshing) && !IsBusy;
        }
        #endregion
    }
}
