/*
 * Holds the bindable state of one task as the task pages show it. Every setter follows one
 * pattern: return early when the value is unchanged, otherwise store it and raise PropertyChanged
 * under the property's own name, so bindings refresh only on real changes. CompletionTime also
 * raises CompletionTimeStr, the text that is derived from it. TotalAssignedUsers and AssignedUsers
 * read TotalUsers and AssignedUserList on each get.
 */
using System;
using System.Collections.Generic;
using zenvevan.Core.Extensions;
using zenvevan.Models;
using zenvevan.ViewModels.Base;

namespace zenvevan.ViewModels
{
    /// <summary>
    /// Members shared by the active and planned task view models. Used on its own for the tasks of
    /// a plan template.
    /// </summary>
    public class TaskBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the properties below; within this class each one is written only in
        /// its property setter, which is where the change event is raised.
        /// </summary>
        private int id;
        private int planedTaskId;
        private string name;
        private string description;
        private string location;
        private int state;
        /// <summary>
        /// Both null and 0 mean no planned duration, but only null gives an empty
        /// CompletionTimeStr; 0 is still formatted as a zero duration.
        /// </summary>
        private int? completionTime;
        private bool isAutomated;
        private bool isSelected;
        private bool showToComplete;
        private bool hasLocation;
        private double? latitude;
        private double? longitude;
        private DateTime? schedule;
        private string periodicity;
        private string repeatAt;
        private bool repeatEnabled;
        private bool repetitive;
        private bool repetitiveInstance;
        private int totalUsers;
        private List<UserAssignedBaseViewModel> assignedUserList;
        private List<Document> documentList;
        private List<GroupViewModel> groupList;
        private List<string> tagList;

        public int Id
        {
            get => id;
            set
            {
                // The field starts at 0, so assigning 0 to a fresh instance raises nothing; the
                // same applies to every int and bool property here, which start at 0 or false.
                if (id == value)
                    return;
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Id of the template task this task was activated from.
        /// </summary>
        public int PlanedTaskId
        {
            get => planedTaskId;
            set
            {
                if (planedTaskId == value)
                    return;
                planedTaskId = value;
                OnPropertyChanged(nameof(PlanedTaskId));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison counts any difference in case or characters as a change, and
                // null and empty are different, so going from null to an empty string raises a
                // change.
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Location
        {
            get => location;
            set
            {
                if (string.Equals(location, value, StringComparison.Ordinal))
                    return;
                location = value;
                OnPropertyChanged(nameof(Location));
            }
        }

        /// <summary>
        /// Task status as PlanTaskStatus numbers it (see TaskState).
        /// </summary>
        public int State
        {
            get => state;
            set
            {
                if (state == value)
                    return;
                state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// Planned duration in minutes; 0 or null when none is set.
        /// </summary>
        public int? CompletionTime
        {
            get => completionTime;
            set
            {
                // Lifted int? comparison: null to null is unchanged, null to 0 is a change, and
                // assigning the same number again raises nothing.
                if (completionTime == value)
                    return;
                completionTime = value;
                // CompletionTimeStr has no setter of its own, so it is raised here; without this
                // line a view bound to it would keep the old text. For example, 90 becomes new
                // TimeSpan(0, 90, 0), which normalizes to 1 hour 30 minutes before
                // ToCustomHourMinutes formats it.
                OnPropertyChanged(nameof(CompletionTimeStr));
                OnPropertyChanged(nameof(CompletionTime));
            }
        }

        public bool IsAutomated
        {
            get => isAutomated;
            set
            {
                if (isAutomated == value)
                    return;
                isAutomated = value;
                OnPropertyChanged(nameof(IsAutomated));
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool ShowToComplete
        {
            get => showToComplete;
            set
            {
                if (showToComplete == value)
                    return;
                showToComplete = value;
                OnPropertyChanged(nameof(ShowToComplete));
            }
        }

        /// <summary>
        /// Set independently of Latitude and Longitude; nothing in this class keeps the flag and
        /// the coordinates consistent.
        /// </summary>
        public bool HasLocation
        {
            get => hasLocation;
            set
            {
                if (hasLocation == value)
                    return;
                hasLocation = value;
                OnPropertyChanged(nameof(HasLocation));
            }
        }

        public double? Latitude
        {
            get => latitude;
            set
            {
                // For double?, null against null counts as unchanged, while null against any
                // number counts as a change.
                if (latitude == value)
                    return;
                latitude = value;
                OnPropertyChanged(nameof(Latitude));
            }
        }

        public double? Longitude
        {
            get => longitude;
            set
            {
                if (longitude == value)
                    return;
                longitude = value;
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public DateTime? Schedule
        {
            get => schedule;
            set
            {
                // DateTime equality compares ticks and ignores Kind, so assigning the same instant
                // with a different Kind raises no change.
                if (schedule == value)
                    return;
                schedule = value;
                OnPropertyChanged(nameof(Schedule));
            }
        }

        /// <summary>
        /// Comma-separated day numbers the task repeats on, Sunday = 0.
        /// </summary>
        public string Periodicity
        {
            get => periodicity;
            set
            {
                // With Sunday = 0, "1,3,5" means Monday, Wednesday and Friday; because the
                // comparison is ordinal, "1,3" and "1, 3" are different values and the change is
                // raised.
                if (string.Equals(periodicity, value, StringComparison.Ordinal))
                    return;
                periodicity = value;
                OnPropertyChanged(nameof(Periodicity));
            }
        }

        /// <summary>
        /// Local time of day a repetition activates at.
        /// </summary>
        public string RepeatAt
        {
            get => repeatAt;
            set
            {
                if (string.Equals(repeatAt, value, StringComparison.Ordinal))
                    return;
                repeatAt = value;
                OnPropertyChanged(nameof(RepeatAt));
            }
        }

        public bool RepeatEnabled
        {
            get => repeatEnabled;
            set
            {
                if (repeatEnabled == value)
                    return;
                repeatEnabled = value;
                OnPropertyChanged(nameof(RepeatEnabled));
            }
        }

        public bool Repetitive
        {
            get => repetitive;
            set
            {
                if (repetitive == value)
                    return;
                repetitive = value;
                OnPropertyChanged(nameof(Repetitive));
            }
        }

        public bool RepetitiveInstance
        {
            get => repetitiveInstance;
            set
            {
                if (repetitiveInstance == value)
                    return;
                repetitiveInstance = value;
                OnPropertyChanged(nameof(RepetitiveInstance));
            }
        }

        /// <summary>
        /// Kept separately from AssignedUserList; nothing here keeps this count equal to the length
        /// of the list.
        /// </summary>
        public int TotalUsers
        {
            get => totalUsers;
            set
            {
                if (totalUsers == value)
                    return;
                totalUsers = value;
                OnPropertyChanged(nameof(TotalUsers));
            }
        }

        public List<UserAssignedBaseViewModel> AssignedUserList
        {
            get => assignedUserList;
            set
            {
                // Equals compares the list references, so a change is raised only when a different
                // list instance is assigned. Adding items to or removing items from the current
                // list raises nothing; to refresh the view, assign a new list.
                if (Equals(assignedUserList, value))
                    return;
                assignedUserList = value;
                OnPropertyChanged(nameof(AssignedUserList));
            }
        }

        public List<Document> DocumentList
        {
            get => documentList;
            set
            {
                if (Equals(documentList, value))
                    return;
                documentList = value;
                OnPropertyChanged(nameof(DocumentList));
            }
        }

        public List<GroupViewModel> GroupList
        {
            get => groupList;
            set
            {
                if (Equals(groupList, value))
                    return;
                groupList = value;
                OnPropertyChanged(nameof(GroupList));
            }
        }

        public List<string> TagList
        {
            get => tagList;
            set
            {
                if (Equals(tagList, value))
                    return;
                tagList = value;
                OnPropertyChanged(nameof(TagList));
            }
        }

        /// <summary>
        /// CompletionTime as hours and minutes; empty when it is not set.
        /// </summary>
        public string CompletionTimeStr => CompletionTime.HasValue ? new TimeSpan(0, CompletionTime.Value, 0).ToCustomHourMinutes() : string.Empty;

        /// <summary>
        /// Formats TotalUsers on each read, so 12 gives "12"; it raises no change of its own when
        /// TotalUsers changes.
        /// </summary>
        public string TotalAssignedUsers => TotalUsers.ToString();

        /// <summary>
        /// Returns the same instance as AssignedUserList rather than a copy, so both names refer to
        /// one list.
        /// </summary>
        public List<UserAssignedBaseViewModel> AssignedUsers => AssignedUserList;
    }
}
