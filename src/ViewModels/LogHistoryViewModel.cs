/*
 * Holds a log history and a filtered copy for display: History is the full list and HistoryToShow
 * is what the view shows. Setting Filter reruns Search at once, so typing narrows the list live,
 * and the Search command does the same on demand. Search keeps entries whose Description contains
 * the filter text, ignoring case, and an empty or null filter shows the whole history. The Refresh
 * command restores the full list without clearing Filter. Group selection data is held alongside
 * for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class LogHistoryViewModel : Base.ViewModelBase
    {
        string filter;
        bool isRefreshing;
        List<LogViewModel> historyToShow;
        List<LogViewModel> history;
        GroupViewModel selectedGroup;
        List<GroupViewModel> groups;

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
                OnPropertyChanged("Filter");
                // Search runs before the Filter change notice is raised, so HistoryToShow is
                // already updated when listeners hear about the new filter.
                Search();
                RaisePropertyChanged(() => Filter);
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
                OnPropertyChanged("IsRefreshing");
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public List<LogViewModel> HistoryToShow
        {
            get => historyToShow;
            set
            {
                if (Equals(historyToShow, value))
                {
                    return;
                }

                historyToShow = value;
                OnPropertyChanged("HistoryToShow");
                RaisePropertyChanged(() => HistoryToShow);
            }
        }

        public List<LogViewModel> History
        {
            get => history;
            set
            {
                if (Equals(history, value))
                {
                    return;
                }

                history = value;
                OnPropertyChanged("History");
                RaisePropertyChanged(() => History);
            }
        }

        public GroupViewModel SelectedGroup
        {
            get => selectedGroup;
            set
            {
                if (Equals(selectedGroup, value))
                {
                    return;
                }

                selectedGroup = value;
                OnPropertyChanged("SelectedGroup");
                RaisePropertyChanged(() => SelectedGroup);
            }
        }

        public List<GroupViewModel> Groups
        {
            get => groups;
            set
            {
                if (Equals(groups, value))
                {
                    return;
                }

                groups = value;
                OnPropertyChanged("Groups");
                RaisePropertyChanged(() => Groups);
            }
        }

        public LogHistoryViewModel()
        {
            History = new List<LogViewModel>();
            HistoryToShow = new List<LogViewModel>();
            // Both commands are registered under fixed names in the base class's Commands
            // dictionary, so a name registered twice on one instance would make Add throw.
            Commands.Add("Search", new Command(SearchCommand));
            Commands.Add("Refresh", new Command(RefereshCommand));
        }

        void SearchCommand()
        {
            Search();
        }

        void Search()
        {
            IsRefreshing = true;
            if (string.IsNullOrEmpty(Filter))
            {
                // HistoryToShow then refers to the same list as History, not a copy.
                HistoryToShow = History;
            }
            else
            {
                // Matching is a lowercase substring check: the filter "Err" matches "Login error"
                // but not "Login failed". An entry with a null Description throws here.
                HistoryToShow = History.Where(p => p.Description.ToLowerInvariant().Contains(filter.ToLowerInvariant())).ToList();
            }
            IsRefreshing = false;
        }

        void RefereshCommand()
        {
            // The filter text stays as it was, so the shown list and Filter disagree until Filter
            // is next set. If HistoryToShow already refers to History, the setter treats this as
            // no change and raises no notice.
            HistoryToShow = History;
        }
    }
}
