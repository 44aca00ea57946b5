/*
 * Holds a list of plans and derives the visible subset from the page type, a date range and a name
 * filter. The full list sits in Plan and the visible one in PlanToShow. Setting Filter or running
 * the "Search" command calls Search, which picks a date rule from PageItemType and then applies
 * the name filter. The "Refresh" command drops both filters and shows the full list again. Each
 * setter raises its change through both OnPropertyChanged and RaisePropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenvevan.Core.Extensions;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class ActivePlansViewModel : ViewModelBase
    {
        #region Fields, properties
        private string filter;
        private bool isRefreshing;
        private List<PlanViewModel> plan;
        private List<PlanViewModel> planToShow;
        private DateTime startDate;
        private DateTime endDate;
        public string Filter
        {
            get { return filter; }
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new value
                // and re-runs Search.
                if (String.Equals(filter, value, StringComparison.Ordinal)) return;
                filter = value;
                OnPropertyChanged(nameof(Filter));
                // Search runs before the second change notification, so PlanToShow has already
                // been recomputed for the new filter.
                this.Search();
                this.RaisePropertyChanged(() => this.Filter);
            }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                if (isRefreshing == value) return;
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
                this.RaisePropertyChanged(() => this.IsRefreshing);
            }
        }

        public List<PlanViewModel> Plan
        {
            get { return plan; }
            set
            {
                // object.Equals on lists compares references, so assigning a new list with the
                // same items still raises a notification.
                if (object.Equals(plan, value)) return;
                plan = value;
                OnPropertyChanged(nameof(Plan));
                this.RaisePropertyChanged(() => this.Plan);
            }
        }

        public List<PlanViewModel> PlanToShow
        {
            get { return planToShow; }
            set
            {
                if (object.Equals(planToShow, value)) return;
                planToShow = value;
                OnPropertyChanged(nameof(PlanToShow));
                this.RaisePropertyChanged(() => this.PlanToShow);
            }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                if (DateTime.Equals(startDate, value)) return;
                startDate = value;
                OnPropertyChanged(nameof(StartDate));
                this.RaisePropertyChanged(() => this.StartDate);
            }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                if (DateTime.Equals(endDate, value)) return;
                endDate = value;
                OnPropertyChanged(nameof(EndDate));
                this.RaisePropertyChanged(() => this.EndDate);
            }
        }
        #endregion
        public ActivePlansViewModel()
        {
            // Both lists start empty rather than null, so a Search or Refresh before any data is
            // loaded yields an empty list.
            this.Plan = new List<PlanViewModel>();
            this.PlanToShow = new List<PlanViewModel>();
            // Commands comes from the base class; the keys "Search" and "Refresh" are how callers
            // look these commands up.
            this.Commands.Add("Search", new Command(SearchCommand));
            this.Commands.Add("Refresh", new Command(RefreshCommand));
        }

        private void SearchCommand()
        {
            this.Search();
        }

        private void Search()
        {
            switch (PageItemType)
            {
                case Enums.PageType.CompletedSticks:
                    // Only the .Date parts are compared and both ends are inclusive, so a plan
                    // finished late on the end day still passes; every plan must have a FinishTime
                    // here, because .Value is read without a check.
                    PlanToShow = Plan.Where(p => p.FinishTime.Value.Date >= StartDate.Date && p.FinishTime.Value.Date <= EndDate.Date).ToList();
                    break;
                case Enums.PageType.CancelledSticks:
                    // Same inclusive date-only range as above, applied to CancelTime, which must
                    // have a value for every plan.
                    PlanToShow = Plan.Where(p => p.CancelTime.Value.Date >= StartDate.Date && p.CancelTime.Value.Date <= EndDate.Date).ToList();
                    break;
                case Enums.PageType.PlanSticks:
                    // This assigns the same list object as Plan, not a copy; the name filter below
                    // then builds a new list.
                    PlanToShow = Plan;
                    break;
                default:
                    PlanToShow = Plan;
                    break;
            }
            if (!String.IsNullOrEmpty(Filter))
            {
                // Runs after the page-type step, so the name match narrows the date-filtered
                // result; it is a case-insensitive substring match on Name.
                this.PlanToShow = this.PlanToShow.Where(p => p.Name.Contains(filter, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }
        }

        private void RefreshCommand()
        {
            // Shows the full Plan list while Filter and the dates keep their values; IsRefreshing
            // is left unchanged.
            this.PlanToShow = Plan;
        }
    }
}
