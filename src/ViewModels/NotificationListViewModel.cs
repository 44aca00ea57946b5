/*
 * Keeps a list of notification items and lets a text filter decide which are shown. Notifications
 * holds everything, and NotificationsToShow is what the view binds to. Setting Filter re-filters
 * immediately. The "Search" entry in the base class's Commands collection filters again, while
 * "Refresh" restores the full list regardless of the filter. Nothing in this class fills the lists
 * or the two group lists, which start empty and are only held and notified here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class NotificationListViewModel : Base.ViewModelBase
    {
        private bool showData;
        private string filter;
        private bool isRefreshing;
        private List<CustomGroupViewModel> groups;
        private List<CustomGroupViewModel> groupsUsers;
        private List<NotificationViewModel> notifications;
        private List<NotificationViewModel> notificationsToShow;

        /// <summary>
        /// Starts true in the constructor and is not changed anywhere in this class.
        /// </summary>
        public bool ShowData
        {
            get => showData;
            set
            {
                if (showData == value) return;

                showData = value;

                OnPropertyChanged(nameof(ShowData));
                RaisePropertyChanged(() => ShowData);

            }
        }

        public string Filter
        {
            get => filter;
            set
            {
                if (string.Equals(filter, value, StringComparison.Ordinal)) return;

                filter = value;

                OnPropertyChanged(nameof(Filter));
                // Search runs before the second notification, so NotificationsToShow already
                // matches the new text, including when the filter is cleared.
                Search();
                RaisePropertyChanged(() => Filter);
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value) return;

                isRefreshing = value;

                OnPropertyChanged(nameof(IsRefreshing));
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public List<CustomGroupViewModel> Groups
        {
            get => groups;
            set
            {
                if (Equals(groups, value)) return;

                groups = value;

                OnPropertyChanged(nameof(Groups));
                RaisePropertyChanged(() => Groups);
            }
        }

        public List<CustomGroupViewModel> GroupsUsers
        {
            get => groupsUsers;
            set
            {
                if (Equals(groupsUsers, value)) return;

                groupsUsers = value;

                OnPropertyChanged(nameof(GroupsUsers));
                RaisePropertyChanged(() => groupsUsers);
            }
        }

        public List<NotificationViewModel> Notifications
        {
            get => notifications;
            set
            {
                if (Equals(notifications, value)) return;

                notifications = value;

                OnPropertyChanged(nameof(Notifications));
                RaisePropertyChanged(() => Notifications);
            }
        }

        public List<NotificationViewModel> NotificationsToShow
        {
            get => notificationsToShow;
            set
            {
                if (Equals(notificationsToShow, value)) return;

                notificationsToShow = value;

                OnPropertyChanged(nameof(NotificationsToShow));
                RaisePropertyChanged(() => NotificationsToShow);
            }
        }

        public NotificationListViewModel()
        {
            // All lists start empty rather than null, so Search can run its Where before any data
            // arrives.
            Notifications = new List<NotificationViewModel>();
            NotificationsToShow = new List<NotificationViewModel>();
            Groups = new List<CustomGroupViewModel>();
            GroupsUsers = new List<CustomGroupViewModel>();

            // Registered by string key in the base class's Commands collection. "Search" filters,
            // and "Refresh" shows the full list.
            Commands.Add("Search", new Command(SearchCommand));
            Commands.Add("Refresh", new Command(RefreshCommand));
            ShowData = true;
        }

        private void SearchCommand()
        {
            Search();
        }

        private void Search()
        {
            // IsRefreshing goes true and back to false within this synchronous call, so both
            // changes are raised but the flag never stays on.
            IsRefreshing = true;

            // Both sides are lowercased with invariant rules, so "ALERT" matches "Low alert". An
            // empty filter shares the Notifications instance instead of copying it.
            NotificationsToShow = string.IsNullOrEmpty(Filter)
                ? Notifications
                : new List<NotificationViewModel>(Notifications.Where(p => p.Title.ToLowerInvariant().Contains(filter.ToLowerInvariant())));

            IsRefreshing = false;
        }

        private void RefreshCommand()
        {
            // Ignores Filter: the full list is shown even while filter text is still set.
            NotificationsToShow = Notifications;
        }
    }
}
