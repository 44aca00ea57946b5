using System;
using System.Collections.Generic;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels.Base;

namespace zenvevan.ViewModels
{
    /// <summary>
    /// A task card in the plan details and the user home. Its clock and status label follow the
    /// same rules as ActiveTaskViewModel, which computes them.
    /// </summary>
    public class TaskViewModel : ViewModelBase
    {
        public int Id { get; set; }
        public bool AutoActivate { get; set; }
        /// <summary>
        /// Task status as PlanTaskStatus numbers it.
        /// </summary>
        public int State { get; set; }
        public int ColorBarStatus { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Full name of the user who completed the task; empty if none.
        /// </summary>
        public string CompletedUser { get; set; }
        public List<ProfileViewModel> AssignedUsersList { get; set; }
        public DateTime? ActivationTime { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// Planned duration in minutes.
        /// </summary>
        public int? CompletionTime { get; set; }
        public List<string> Tags { get; set; }
        public bool IsOverDue { get; set; }
        public bool ShowActivateOn { get; set; }
        public bool ShowActivateRepOn { get; set; }
        public bool NeedAssitence { get; set; }
        public bool IsSelected { get; set; }
        public bool ShowToComplete { get; set; }
        /// <summary>
        /// How many assigned users confirmed the task, as ConfirmationTaskUsers numbers it.
        /// </summary>
        public int UserConfirmation { get; set; }
        public int TotalChatMessages { get; set; }
        public int TotalUnreadChatMessages { get; set; }
        public List<GroupViewModel> GroupList { get; set; }
        public bool Repetitive { get; set; }
        public bool RepetitiveInstance { get; set; }
        public bool RepeatEnabled { get; set; }
        public string RepeatAt { get; set; }
        public string Periodicity { get; set; }
        public DateTime? Schedule { get; set; }
        public int TotalUsers { get; set; }

        public string ActiveTime => Timing.ActiveTime;

        public string ActiveTimeLabel => Timing.ActiveTimeLabel;

        public bool SoonToExpire => Timing.SoonToExpire;

        public bool IsInactive => State == (int)PlanTaskStatus.Inactive;

        /// <summary>
        /// The chat and assistance icons are shown once the task is activated.
        /// </summary>
        public bool ShowIcons => !IsInactive;

        public ConfirmationTaskUsers ConfirmationTask => (ConfirmationTaskUsers)UserConfirmation;

        public string CompletedBy => $"{AppResources.completedBy} {CompletedUser}";

        public string TotalAssignedUsers => TotalUsers.ToString();

        public List<ProfileViewModel> AssignedUsers => AssignedUsersList;

        public List<ProfileViewModel> AssignedUsersForUsers => AssignedUsersList;

        /// <summary>
        /// Meant to be called periodically so bindings re-read the clock-based ActiveTime and
        /// ActiveTimeLabel.
        /// </summary>
        public void ActiveTimeUpdate()
        {
            RaisePropertyChanged(() => ActiveTime);
            RaisePropertyChanged(() => ActiveTimeLabel);
        }

        private ActiveTaskViewModel Timing => new ActiveTaskViewModel
        {
            State = State,
            CompletionTime = CompletionTime,
            StartTime = StartTime,
            EndTime = EndTime
        };
    }
}
