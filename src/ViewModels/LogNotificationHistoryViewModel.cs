/*
 * Filters a list of log-notification entries by user name for display, and defines the per-entry
 * model and a yes/no option holder. History holds the full list and HistoryToShow holds what is
 * bound for display. Search and Referesh rebuild HistoryToShow from History, either as the same
 * list instance or as a filtered copy. Setting Filter runs Search at once, and SearchCommand and
 * RefereshCommand call the same private methods, so History must be filled before filtering has
 * anything to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenvevan.Models.Constants;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class LogNotificationHistoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Search text; null or empty means every entry in History is shown.
        /// </summary>
        private string filter;
        private bool isRefreshing;
        /// <summary>
        /// Either the same list object as history or a new filtered list. It is refreshed only when
        /// Search or Referesh runs, not when History is replaced.
        /// </summary>
        private List<LogNotificationViewModel> historyToShow;
        private List<LogNotificationViewModel> history;
        private Command refereshCommand;
        private Command searchCommand;
        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                // Returning on an equal value keeps Search from running again when the text has
                // not changed.
                if (string.Equals(filter, value)) return;
                filter = value;
                OnPropertyChanged(nameof(Filter));
                // Search runs between the two notifications, so listeners of the first see the new
                // text before HistoryToShow changes.
                Search();
                RaisePropertyChanged(() => Filter);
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
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public List<LogNotificationViewModel> HistoryToShow
        {
            get { return historyToShow; }
            set
            {
                // Equals compares list references here, so assigning the list already shown raises
                // no notification even if its contents changed.
                if (Equals(historyToShow, value)) return;
                historyToShow = value;
                OnPropertyChanged(nameof(HistoryToShow));
                RaisePropertyChanged(() => HistoryToShow);
            }
        }

        public List<LogNotificationViewModel> History
        {
            get { return history; }
            set
            {
                if (Equals(history, value)) return;
                history = value;
                OnPropertyChanged(nameof(History));
                RaisePropertyChanged(() => History);
            }
        }

        public Command RefereshCommand
        {
            get { return refereshCommand; }
            private set
            {
                if (Equals(refereshCommand, value)) return;
                refereshCommand = value;
                OnPropertyChanged(nameof(RefereshCommand));
            }
        }

        public Command SearchCommand
        {
            get { return searchCommand; }
            private set
            {
                if (Equals(searchCommand, value)) return;
                searchCommand = value;
                OnPropertyChanged(nameof(SearchCommand));
            }
        }

        public LogNotificationHistoryViewModel()
        {
            // Both lists start empty, so Search and Referesh never read a null History before data
            // is assigned.
            History = new List<LogNotificationViewModel>();
            HistoryToShow = new List<LogNotificationViewModel>();
            SearchCommand = new Command(() => Search());
            RefereshCommand = new Command(() => Referesh());

        }

        private void Search()
        {
            // IsRefreshing is set and cleared within one synchronous call, so both change
            // notifications fire back to back.
            IsRefreshing = true;
            if (string.IsNullOrEmpty(Filter))
            {
                HistoryToShow = History;
            }
            else
            {
                // The match is a case-insensitive substring test on UserName. For example, filter
                // "MIN" becomes "min" and keeps an entry whose user name is "Admin01".
                HistoryToShow = History
                    .Where(p => p.UserName.ToLowerInvariant().Contains(filter.ToLowerInvariant())).ToList();
            }

            IsRefreshing = false;
        }

        private void Referesh()
        {
            IsRefreshing = true;
            // Discards any filter result and shows History again. Filter keeps its text, so the
            // next change to Filter filters anew.
            HistoryToShow = History;
            IsRefreshing = false;
        }
    }



    /// <summary>
    /// Plain option holder with no change notification, so bindings will not see later edits to its
    /// properties.
    /// </summary>
    public class ResponseYesNoViewModel
    {
        public int Id { get; set; }
        public string Response { get; set; }
        public bool IsSelected { get; set; }
    }


    public class LogNotificationViewModel : ViewModelBase
    {
        private int id;
        private DateTime date;
        private string userName;
        private string profilePicUrl;
        private bool? response;
        private string detail;
        private DateTime? readDate;

        public int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (DateTime.Equals(date, value)) return;
                date = value;
                // StringReadDate is derived from Date, so it is announced as changed together with
                // it.
                OnPropertyChanged(nameof(StringReadDate));
                OnPropertyChanged(nameof(Date));
            }
        }

        /// <summary>
        /// Recomputed on every read from Date, using the short-hours format from ApiConstants.
        /// </summary>
        public string StringReadDate => Date.ToString(ApiConstants.ShortHoursFormat);
       

        public string UserName
        {
            get { return userName; }
            set
            {
                if (string.Equals(userName, value)) return;
                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string ProfilePicUrl
        {
            get { return profilePicUrl; }
            set
            {
                if (string.Equals(profilePicUrl, value)) return;
                profilePicUrl = value;
                OnPropertyChanged(nameof(ProfilePicUrl));
            }
        }

        public bool? Response
        {
            get { return response; }
            set
            {
                // Equals on nullable bools compares values, so null, true and false are three
                // distinct states and only a real change notifies.
                if (Equals(response, value)) return;
                response = value;
                OnPropertyChanged(nameof(Response));
            }
        }

        public string Detail
        {
            get { return detail; }
            set
            {
                if (string.Equals(detail, value)) return;
                detail = value;
                OnPropertyChanged(nameof(Detail));
            }
        }

        public DateTime? ReadDate
        {
            get { return readDate; }
            set
            {
                if (Equals(readDate, value)) return;
                readDate = value;
                OnPropertyChanged(nameof(ReadDate));
            }
        }
    }
}
