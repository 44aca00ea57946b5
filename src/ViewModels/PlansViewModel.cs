/*
 * Keeps a full list of plans and a filtered list for display, and narrows the filtered list
 * whenever Filter changes or the Search command runs. The Refresh command puts the full list back
 * without clearing Filter. IsRefreshing is set to true and back to false around each search.
 */
using System.Collections.Generic;
using System.Linq;
using zenvevan.ViewModels.Base;
using System;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class PlansViewModel : ViewModelBase
    {
        #region Fields

        private string filter;
        private bool isRefreshing;
        private List<Models.Plans> plan;
        private List<Models.Plans> planToShow;

        #endregion

        #region Properties

        public string Filter
        {
            get => filter;
            set
            {
                if (string.Equals(filter, value, StringComparison.Ordinal))
                {
                    return;
                }
                filter = value;
                OnPropertyChanged(nameof(Filter));
                // Search runs on every distinct Filter value, so typing refilters at once; the
                // property is then announced a second time through RaisePropertyChanged.
                Search();
                RaisePropertyChanged(() => this.Filter);
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }

                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
                RaisePropertyChanged(() => this.IsRefreshing);
            }
        }

        public List<Models.Plans> Plan
        {
            get => plan;
            set
            {
                // Equals compares list references, so assigning a different list with the same
                // plans still notifies.
                if (Equals(plan, value))
                {
                    return;
                }

                plan = value;
                OnPropertyChanged(nameof(Plan));
                RaisePropertyChanged(() => this.Plan);
            }
        }

        public List<Models.Plans> PlanToShow
        {
            get => planToShow;
            set
            {
                if (Equals(planToShow, value))
                {
                    return;
                }

                planToShow = value;
                OnPropertyChanged(nameof(PlanToShow));
                RaisePropertyChanged(() => this.PlanToShow);
            }
        }

        #endregion


        public PlansViewModel()
        {
            Plan = new List<Models.Plans>();
            PlanToShow = new List<Models.Plans>();
            // Commands are looked up by these keys: Search reapplies the current filter and
            // Refresh shows the full list.
            Commands.Add("Search", new Command(SearchCommand));  
            Commands.Add("Refresh", new Command(RefereshCommand));

        }

        private void SearchCommand()
        {
            Search();
        }

        void Search()
        {
            IsRefreshing = true;
            // A null or empty filter shows Plan itself rather than a copy, so PlanToShow and Plan
            // become the same list.
            if (string.IsNullOrEmpty(Filter))
            {
                PlanToShow = Plan;
            }
            else
            {
                // Case-insensitive substring match: filter "Ab" keeps a plan named "My abc"
                // because both sides are lowered with the invariant culture.
                PlanToShow = Plan.Where(p =>
                    p.Name.ToLowerInvariant().Contains(this.filter.ToLowerInvariant())).ToList();
            }
            IsRefreshing = false;
        }
        
        private void RefereshCommand()
        {
            // If PlanToShow already refers to Plan, the setter's reference check returns early and
            // no notification is raised.
            PlanToShow = Plan;
        }
    }
}
