/*
 * Shows a plan's task statistics as six radial gauge charts, each with a count label and a percent
 * label, built from the PlanViewModel handed to the constructor. The two-argument constructor
 * stores the plan and its TypePlanDetail and makes the plan the page's binding context. Each time
 * the page appears, LoadInfoCharts rebuilds every chart and label from the plan's counters and
 * task list. The first three gauges use active tasks as their maximum and the last three use
 * in-progress tasks. The tap handlers close the MainPage flyout, remove this page from the detail
 * navigation stack and can push a history page for the same plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Models.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = Microcharts.Entry;

namespace zenvevan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPlanPage : ContentPage
    {
        /// <summary>
        /// Set only by the two-argument constructor; it chooses the PlanType heading and is passed
        /// on to the history page.
        /// </summary>
        TypePlanDetail TypePlanDetail;
        PlanViewModel Plan;
        public void DescriptionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            PopupDescription.IsVisible = true;
        }

        /// <summary>
        /// Cast with as, so this is null when the application's main page is of another type; both
        /// tap handlers read it directly.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public string PlanType
        {
            get
            {
                // Inactive and active plans share the active-plans label, and any other value
                // yields the literal "Unknown".
                return TypePlanDetail switch
                {
                    TypePlanDetail.InactivePlan => AppResources.lblActivePlans,
                    TypePlanDetail.ActivePlan => AppResources.lblActivePlans,
                    TypePlanDetail.CompletedPlan => AppResources.lblCompletedPlans,
                    TypePlanDetail.CancelledPlan => AppResources.lblCancelledPlans,
                    _ => "Unknown",
                };
            }
        }

        /// <summary>
        /// Only builds the XAML; Plan stays null and no binding context is set.
        /// </summary>
        public DashboardPlanPage()
        {
            InitializeComponent();
        }

        public DashboardPlanPage(PlanViewModel plan, TypePlanDetail typePlanDetail)
        {
            Plan = new PlanViewModel();
            Plan = plan;
            TypePlanDetail = typePlanDetail;
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against the plan passed
            // in.
            BindingContext = Plan;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page shows the plan's current counts.
            LoadInfoCharts();
        }

        /// <summary>
        /// Each block builds a one-entry gauge, then fills an "x/total" label and a percent label;
        /// percents use the P0 format, so the output follows the current culture.
        /// </summary>
        private void LoadInfoCharts()
        {
            //Total tasks
            var totalTasks = Plan.TotalActiveTasks;
            //Total active tasks for percent
            var totalActiveTasks = Plan.TotalActiveTasks;
            //Total in progress tasks
            var totalInProgressTasks = Plan.InProgressTasks;

            //Completed tasks
            var entryCompleted = new List<Entry>
            {
                new Entry(Plan.DoneTasks)
                {
                    Color = SkiaSharp.SKColor.Parse(Models.Constants.ApiConstants.p_Green),
                }
            };

            // With MaxValue set to the active-task count, the gauge fills to done/active.
            chrStartedTasks.Chart = new RadialGaugeChart()
            {
                Entries = entryCompleted,
                LineSize = Models.Constants.ApiConstants.LineSize,
                MaxValue = totalActiveTasks
            };

            lblCompletedTasks.Text = $"{Plan.DoneTasks}/{totalTasks}";
            // With 3 done of 8 active, 3/8.0 = 0.375 formats as about "38 %"; the guard gives "0
            // %" when there are no active tasks.
            lblCompletedTasksPercent.Text = (totalActiveTasks > 0 ? ($"{(Plan.DoneTasks / (double)totalActiveTasks):P0}") : "0 %");

            //Not started tasks
            var totalNotStartedTasks = totalActiveTasks - (Plan.DoneTasks + Plan.InProgressTasks);

            var entryNotStartedTasks = new List<Entry>
            {
                new Entry(totalNotStartedTasks)
                {
                    Color = SkiaSharp.SKColor.Parse(Models.Constants.ApiConstants.p_Gray),
                }
            };

            chrNotStartedTasks.Chart = new RadialGaugeChart()
            {
                Entries = entryNotStartedTasks,
                LineSize = Models.Constants.ApiConstants.LineSize,
                MaxValue = totalActiveTasks
            };

            lblNotStartedTasks.Text = $"{totalNotStartedTasks}/{totalTasks}";

            // The not-started percent is 100 minus the rounded done and in-progress percents, so
            // the three shown percents add up to 100. With 3 done and 2 in progress of 8, the text
            // "38 %" becomes 38 and "25 %" becomes 25, leaving 100 − 38 − 25 = 37.
            double completedTasksPercent = Convert.ToDouble(($"{(Plan.DoneTasks / (double)totalActiveTasks):P0}").Replace("%",""));
            double notStartedPercent = Convert.ToDouble(($"{(Plan.InProgressTasks / (double)totalActiveTasks):P0}").Replace("%", ""));
            double realPercent = 100 - completedTasksPercent - notStartedPercent;


            lblNotStartedTasksPercent.Text = totalActiveTasks > 0 ? $"{realPercent} %" : "0 %";

            //Total in progress tasks
            var entryInProgressTasks = new List<Entry>
            {
                new Entry(Plan.InProgressTasks)
                {
                    Color = SkiaSharp.SKColor.Parse(Models.Constants.ApiConstants.p_Yellow),
                }
            };

            chrTotalInProgressTasks.Chart = new RadialGaugeChart()
            {
                Entries = entryInProgressTasks,
                LineSize = Models.Constants.ApiConstants.LineSize,
                MaxValue = totalActiveTasks
            };

            lblTotalOfTaskInprogress.Text = $"{Plan.InProgressTasks}/{totalTasks}";
            lblTotalInProgressTasksPercent.Text = totalActiveTasks > 0 ? ($"{(Plan.InProgressTasks / (double)totalActiveTasks):P0}") : "0 %";

            //Total in progress and will expire
            var totalInProgressWillExpire = Plan.Tasks.Where(t => t.State == Models.TaskState.Started).Where(t => t.SoonToExpire == true).Count();

            // Counts only tasks in the Started state that are flagged SoonToExpire.
            var entryInProgressWillExpireTasks = new List<Entry>
            {
                new Entry(totalInProgressWillExpire)
                {
                    Color = SkiaSharp.SKColor.Parse(Models.Constants.ApiConstants.p_Yellow),
                }
            };

            // From here on, MaxValue is the in-progress count, so these gauges show fractions of
            // in-progress tasks, not of all active tasks.
            chrInProgressWillExpireTasks.Chart = new RadialGaugeChart()
            {
                Entries = entryInProgressWillExpireTasks,
                LineSize = Models.Constants.ApiConstants.LineSize,
                MaxValue = totalInProgressTasks
            };

            lblTotalInProgressWillExpire.Text = $"{totalInProgressWillExpire}/{totalInProgressTasks}";
            // With 1 expiring of 2 in progress, 1/2.0 formats as 50 %.
            lblTotalInProgressWillExpirePercent.Text = totalInProgressTasks > 0 ? ($"{(totalInProgressWillExpire) / (double)totalInProgressTasks:P0}") : "0 %";

            //Total assistance
            var totalAssistance = Plan.Tasks.Where(t => t.State == Models.TaskState.Started).Where(t => t.NeedAssitence == true).Count();

            // Counts Started tasks flagged NeedAssitence, out of the in-progress total.
            var entryNeedAssistanceTasks = new List<Entry>
            {
                new Entry(totalAssistance)
                {
                    Color = SkiaSharp.SKColor.Parse(Models.Constants.ApiConstants.p_Orange),
                }
            };

            chrAssistenceTasks.Chart = new RadialGaugeChart()
            {
                Entries = entryNeedAssistanceTasks,
                LineSize = Models.Constants.ApiConstants.LineSize,
                MaxValue = totalInProgressTasks
            };

            lblNeedAssistanceTasks.Text = $"{totalAssistance}/{totalInProgressTasks}";
            lblNeedAssistanceTasksPercent.Text = totalInProgressTasks > 0 ? ($"{(totalAssistance) / (double)totalInProgressTasks:P0}") : "0 %";

            //Total overdue
            var totalOverdueInprogress = Plan.OverdueInProgressTasks;

            // The overdue count comes from the plan's OverdueInProgressTasks counter rather than
            // from filtering Tasks.
            var entryOverdueTasks = new List<Entry>
            {
                new Entry(totalOverdueInprogress)
                {
                    Color = SkiaSharp.SKColor.Parse(Models.Constants.ApiConstants.p_Red),
                }
            };

            chrOverdueTasks.Chart = new RadialGaugeChart()
            {
                Entries = entryOverdueTasks,
                LineSize = Models.Constants.ApiConstants.LineSize,
                MaxValue = totalInProgressTasks
            };

            lblOverdueTasks.Text = $"{totalOverdueInprogress}/{totalInProgressTasks}";
            lblOverdueTasksPercent.Text = totalInProgressTasks > 0 ? ($"{(totalOverdueInprogress) / (double)totalInProgressTasks:P0}") : "0 %";
            
        }

        /// <summary>
        /// Removing this page from the detail stack brings back the page beneath it.
        /// </summary>
        void ViewPlan_TappedAsync(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            RootPage.Detail.Navigation.RemovePage(this);
        }

        async void ViewHistory_TappedAsync(object sender, EventArgs e)
        {
            RootPage.IsPresented = false;
            // The page is removed before the push, so the history page takes this page's place in
            // the stack instead of sitting on top of it.
            RootPage.Detail.Navigation.RemovePage(this);
            await RootPage.Detail.Navigation.PushAsync(new Views.Plans.HistoryPlanPage(Plan.Id, TypePlanDetail));
        }
    }
}
