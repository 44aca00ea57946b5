/*
 * Holds one plan's display state for data binding: identity and text, who started, completed or
 * cancelled it and when, task counts, task lists and tags, date and time picker bounds, repetition
 * settings, and a validated cancellation reason. Each setter returns early when the value is
 * unchanged and otherwise raises notifications through the ViewModelBase helpers. Several setters
 * also raise notifications for computed strings such as ActivatedSince, CompletedOn, ActiveTime,
 * NontartedTask and ProgressString, so a bound view refreshes them when their inputs change. While
 * a plan is running, ActiveTime depends on the clock, so its owner must call ActiveTimeUpdate to
 * refresh it. ValidatePlan checks CancelReason against the rule that the constructor installs.
 */
using zenvevan.ViewModels.Base;
using System;
using System.Collections.Generic;
using zenvevan.Core.Helpers;
using Xamarin.Forms;
using zenvevan.Models;
using Xamarin.Essentials;
using zenvevan.Core.Services;
using zenvevan.Models.Constants;
using zenvevan.Core.Validations;
using zenvevan.Resources;

namespace zenvevan.ViewModels
{
    /// <summary>
    /// Inherits OnPropertyChanged, RaisePropertyChanged and the Validate plumbing from
    /// ViewModelBase. A new instance already has empty Tasks and TasksToShow lists and a configured
    /// cancel-reason validator; InactiveTasks and Tags stay null until they are assigned.
    /// </summary>
    public class PlanViewModel : ViewModelBase
    {
        #region ATTRIBUTES

        /// <summary>
        /// Most backing members here are private auto-properties rather than fields. Each public
        /// setter compares before storing, so assigning the same value twice raises nothing the
        /// second time.
        /// </summary>
        int _id { get; set; }
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged(nameof(Id));

            }
        }

        int _activatedFromId { get; set; }
        public int ActivatedFromId
        {
            get { return _activatedFromId; }
            set
            {
                if (_activatedFromId == value)
                {
                    return;
                }
                _activatedFromId = value;
                OnPropertyChanged(nameof(ActivatedFromId));

            }
        }

        int _order { get; set; }
        public int Order
        {
            get { return _order; }
            set
            {
                if (_order == value)
                {
                    return;
                }
                _order = value;
                OnPropertyChanged(nameof(Order));

            }
        }

        string _name { get; set; }
        public string Name
        {
            get { return _name; }
            set
            {
                // The static String.Equals compares ordinally and treats two nulls as equal, so a
                // null assigned over a null is ignored.
                if (String.Equals(_name, value))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(nameof(Name));
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// HasDocuments starts as true, while the other flags in this class start as false.
        /// </summary>
        bool _hasDocuments = true;
        public bool HasDocuments
        {
            get { return _hasDocuments; }
            set
            {
                if (_hasDocuments == value)
                {
                    return;
                }
                _hasDocuments = value;
                OnPropertyChanged(nameof(HasDocuments));

            }
        }

        bool showStatusFilter { get; set; }
        public bool ShowStatusFiler
        {
            get { return showStatusFilter; }
            set
            {
                if (showStatusFilter == value)
                {
                    return;
                }
                showStatusFilter = value;
                OnPropertyChanged(nameof(ShowStatusFiler));
                RaisePropertyChanged(() => ShowStatusFiler);
            }
        }

        string _description { get; set; }
        public string Description
        {
            get { return _description; }
            set
            {
                if (String.Equals(_description, value))
                {
                    return;
                }
                _description = value;
                OnPropertyChanged(nameof(Description));

            }
        }
        /// <summary>
        /// State is kept as a raw integer; nothing in this class maps it to a label or restricts
        /// its range.
        /// </summary>
        int _state { get; set; }
        public int State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        string _icon { get; set; }
        public string Icon
        {
            get { return _icon; }
            set
            {
                if (String.Equals(_icon, value))
                {
                    return;
                }
                _icon = value;
                OnPropertyChanged(nameof(Icon));

            }
        }

        string _activatedBy { get; set; }
        public string ActivatedBy
        {
            get { return _activatedBy; }
            set
            {
                if (String.Equals(_activatedBy, value))
                {
                    return;
                }
                _activatedBy = value;
                // ActivatedSince embeds this name, so it is raised together with ActivatedBy.
                OnPropertyChanged(nameof(ActivatedSince));
                OnPropertyChanged(nameof(ActivatedBy));
            }
        }

        string _completedBy { get; set; }
        public string CompletedBy
        {
            get { return _completedBy; }
            set
            {
                if (String.Equals(_completedBy, value))
                {
                    return;
                }
                _completedBy = value;
                // CompletedSince embeds the completer's name. CompletedOn does not use it, so it
                // is not raised here.
                OnPropertyChanged(nameof(CompletedSince));
                OnPropertyChanged(nameof(CompletedBy));
            }
        }

        string _cancelledBy { get; set; }
        public string CancelledBy
        {
            get { return _cancelledBy; }
            set
            {
                if (String.Equals(_cancelledBy, value))
                {
                    return;
                }
                _cancelledBy = value;
                // The canceller's name appears in both CancelledSince and CancelledOn, so both are
                // refreshed.
                OnPropertyChanged(nameof(CancelledSince));
                OnPropertyChanged(nameof(CancelledOn));
                OnPropertyChanged(nameof(CancelledBy));
            }
        }

        string _cancellationReason { get; set; }
        public string CancellationReason
        {
            get { return _cancellationReason; }
            set
            {
                if (String.Equals(_cancellationReason, value))
                {
                    return;
                }
                _cancellationReason = value;
                OnPropertyChanged(nameof(CancellationReason));
            }
        }

        double _progress { get; set; }
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value)
                {
                    return;
                }
                _progress = value;
                // ProgressString is formatted from Progress, so it is raised before Progress
                // itself.
                OnPropertyChanged(nameof(ProgressString));
                OnPropertyChanged(nameof(Progress));

            }
        }

        DateTime? _startTime { get; set; }
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                if (_startTime == value)
                {
                    return;
                }
                _startTime = value;
                

                // StartTime is the base of both ActivatedSince and every branch of ActiveTime, so
                // those computed values are refreshed here.
                OnPropertyChanged(nameof(ActivatedSince));
                OnPropertyChanged(nameof(ActiveTime));
                OnPropertyChanged(nameof(StartTime));
            }
        }

        DateTime? _finishTime { get; set; }
        public DateTime? FinishTime
        {
            get { return _finishTime; }
            set
            {
                if (_finishTime == value)
                {
                    return;
                }
                _finishTime = value;

                // FinishTime feeds CompletedSince, CompletedOn and the first branch of ActiveTime,
                // so all three are re-announced.
                OnPropertyChanged(nameof(CompletedSince));
                OnPropertyChanged(nameof(CompletedOn));
                OnPropertyChanged(nameof(ActiveTime));
                OnPropertyChanged(nameof(FinishTime));
            }
        }

        DateTime? _cancelTime { get; set; }
        public DateTime? CancelTime
        {
            get { return _cancelTime; }
            set
            {
                if (_cancelTime == value)
                {
                    return;
                }
                _cancelTime = value;

                // CancelTime feeds both cancellation strings and the second branch of ActiveTime.
                OnPropertyChanged(nameof(CancelledSince));
                OnPropertyChanged(nameof(CancelledOn));
                OnPropertyChanged(nameof(ActiveTime));
                OnPropertyChanged(nameof(CancelTime));
            }
        }

        int _totalTasks { get; set; }
        public int TotalTasks
        {
            get { return _totalTasks; }
            set
            {
                if (_totalTasks == value)
                {
                    return;
                }
                _totalTasks = value;

                OnPropertyChanged(nameof(TotalTasks));
            }
        }
        int _totalActiveTasks { get; set; }
        public int TotalActiveTasks
        {
            get { return _totalActiveTasks; }
            set
            {
                if (_totalActiveTasks == value)
                {
                    return;
                }
                _totalActiveTasks = value;

                // NontartedTask is computed from this count, so it is raised here. The
                // InProgressTasks setter does the same.
                OnPropertyChanged(nameof(NontartedTask));
                OnPropertyChanged(nameof(TotalActiveTasks));
            }
        }
        int _overdueTasks { get; set; }
        public int OverdueTasks
        {
            get { return _overdueTasks; }
            set
            {
                if (_overdueTasks == value)
                {
                    return;
                }
                _overdueTasks = value;

                OnPropertyChanged(nameof(OverdueTasks));
            }
        }
        int _overdueInProgressTasks { get; set; }
        public int OverdueInProgressTasks
        {
            get { return _overdueInProgressTasks; }
            set
            {
                if (_overdueInProgressTasks == value)
                {
                    return;
                }
                _overdueInProgressTasks = value;

                OnPropertyChanged(nameof(OverdueInProgressTasks));
            }
        }
        int _overdueCompletedTasks { get; set; }
        public int OverdueCompletedTasks
        {
            get { return _overdueCompletedTasks; }
            set
            {
                if (_overdueCompletedTasks == value)
                {
                    return;
                }
                _overdueCompletedTasks = value;

                OnPropertyChanged(nameof(OverdueCompletedTasks));
            }
        }
        int _needAssistanceTasks { get; set; }
        public int NeedAssistanceTasks
        {
            get { return _needAssistanceTasks; }
            set
            {
                if (_needAssistanceTasks == value)
                {
                    return;
                }
                _needAssistanceTasks = value;

                OnPropertyChanged(nameof(NeedAssistanceTasks));
            }
        }
        int _inProgressTasks { get; set; }
        public int InProgressTasks
        {
            get { return _inProgressTasks; }
            set
            {
                if (_inProgressTasks == value)
                {
                    return;
                }
                _inProgressTasks = value;

                OnPropertyChanged(nameof(NontartedTask));
                OnPropertyChanged(nameof(InProgressTasks));
            }
        }

        int _doneTasks { get; set; }
        public int DoneTasks
        {
            get { return _doneTasks; }
            set
            {
                if (_doneTasks == value)
                {
                    return;
                }
                _doneTasks = value;

                OnPropertyChanged(nameof(DoneTasks));
            }
        }

        /// <summary>
        /// This value has no setter or field; it is computed on each read. For example, 10 active
        /// tasks and 4 in progress gives 6. Nothing clamps it, so the result follows the two counts
        /// as they are set.
        /// </summary>
        public int NontartedTask
        {
            get { return TotalActiveTasks - InProgressTasks; }
        }

        int _totalInActiveTasks { get; set; }
        public int TotalInActiveTasks
        {
            get { return _totalInActiveTasks; }
            set
            {
                if (_totalInActiveTasks == value)
                {
                    return;
                }
                _totalInActiveTasks = value;

                OnPropertyChanged(nameof(TotalInActiveTasks));
            }
        }

        int _toDoTasks { get; set; }
        public int ToDoTasks
        {
            get { return _toDoTasks; }
            set
            {
                if (_toDoTasks == value)
                {
                    return;
                }
                _toDoTasks = value;

                OnPropertyChanged(nameof(ToDoTasks));
            }
        }

        public string ActivatedSince
        {
            get
            {
                // The text is built from localized pieces: label, name, the word for "on", then a
                // short date. When StartTime is null, the null-conditional call yields null, which
                // concatenation treats as empty, so the text ends after the "on" label and a
                // space.
                return AppResources.activatedBy + " " + ActivatedBy + " " + AppResources.on + " " + StartTime?.ToString(AppResources.strDateShortFormat);
            }
        }

        public string CompletedSince
        {
            get
            {
                return AppResources.completedBy + " " + CompletedBy + " " + AppResources.on + " " + FinishTime?.ToString(AppResources.strDateShortFormat);
            }
        }

        public string CancelledSince
        {
            get
            {
                return AppResources.cancelledBy + " " + CancelledBy + " " + AppResources.on + " " + CancelTime?.ToString(AppResources.strDateShortFormat);
            }
        }

        public string CompletedOn
        {
            get
            {
                // Unlike CompletedSince, this leaves out the completer's name and uses only the
                // label and the short date. For that reason the CompletedBy setter does not
                // refresh it.
                return AppResources.completedBy + " " + FinishTime?.ToString(AppResources.strDateShortFormat);
            }
        }

        public string CancelledOn
        {
            get
            {
                // CancelledOn differs from CancelledSince only in the date: it uses
                // ApiConstants.LongDateFormat with Settings.CultureInfo, while CancelledSince uses
                // AppResources.strDateShortFormat with the current culture.
                return AppResources.cancelledBy + " " + CancelledBy + " " + AppResources.on + " " + CancelTime?.ToString(ApiConstants.LongDateFormat, Settings.CultureInfo);
            }
        }


        /// <summary>
        /// The field is overwritten on every read of ActiveTime, so it only holds the last computed
        /// result.
        /// </summary>
        string activeTime = "00 : 00";
        public string ActiveTime
        {
            get
            {
                // Without a StartTime, the getter returns this default, which is spaced
                // differently from the hh:mm:ss form that the branches below build.
                activeTime = "00 : 00";
                // Branch order decides which end point counts: FinishTime first, then CancelTime,
                // then the current clock. A plan that has both a finish time and a cancel time is
                // measured to the finish time.
                if (StartTime != null && FinishTime != null)
                {
                    var ts = ((DateTime)FinishTime).Subtract((DateTime)StartTime);
                    // Hours come from TotalHours truncated to int, so whole days are not lost. A
                    // start of 09:00:00 and a finish of 11:05:30 gives 2.09 hours, shown as
                    // "02:05:30". A span of 1 day 2 h 30 min shows as "26:30:00".
                    activeTime = Math.Abs((int)ts.TotalHours).ToString().PadLeft(2, '0') + ":" + ts.Minutes.ToString().PadLeft(2, '0') + ":" + ts.Seconds.ToString().PadLeft(2, '0');
                }
                else if (StartTime != null && CancelTime != null)
                {
                    var ts = ((DateTime)CancelTime).Subtract((DateTime)StartTime);
                    activeTime = Math.Abs((int)ts.TotalHours).ToString().PadLeft(2, '0') + ":" + ts.Minutes.ToString().PadLeft(2, '0') + ":" + ts.Seconds.ToString().PadLeft(2, '0');
                }
                else if (StartTime != null)
                {
                    // A running plan is measured against local DateTime.Now, so the result grows
                    // over time even though no property changes.
                    var ts = DateTime.Now.Subtract((DateTime)StartTime);
                    activeTime = Math.Abs((int)ts.TotalHours).ToString().PadLeft(2, '0') + ":" + ts.Minutes.ToString().PadLeft(2, '0') + ":" + ts.Seconds.ToString().PadLeft(2, '0');
                }
                return activeTime;
            }
        }

        /// <summary>
        /// No setter fires while only StartTime is set, so the owner must call this repeatedly for
        /// a bound view to show the running time moving.
        /// </summary>
        public void ActiveTimeUpdate()
        {
            RaisePropertyChanged(() => ActiveTime);
        }

        public string ProgressString
        {
            get
            {
                // Assigning AppResources.Culture on every read affects any later AppResources
                // lookup, not only this string.
                AppResources.Culture = Settings.CultureInfo;
                // The "P0" format multiplies by 100 and rounds to whole percent, so Progress is
                // read as a fraction. For example, 0.256 shows as 26, and 1 shows as 100, with the
                // culture's percent sign and placement.
                return AppResources.GeneralProgress + ": " + Progress.ToString("P0");
            }

        }

        bool _hasAssistances { get; set; }
        public bool HasAssistances
        {
            get { return _hasAssistances; }
            set
            {
                if (_hasAssistances == value)
                {
                    return;
                }
                _hasAssistances = value;

                OnPropertyChanged(nameof(HasAssistances));
            }
        }
        bool _hasOverdueTasks { get; set; }
        public bool HasOverdueTasks
        {
            get { return _hasOverdueTasks; }
            set
            {
                if (_hasOverdueTasks == value)
                {
                    return;
                }
                _hasOverdueTasks = value;

                OnPropertyChanged(nameof(HasOverdueTasks));
            }
        }

        List<TaskViewModel> _tasks { get; set; }
        public List<TaskViewModel> Tasks
        {
            get { return _tasks; }
            set
            {
                // For lists, Equals compares references. Adding or removing items in place
                // therefore raises nothing; assign a new list to notify the view.
                if (Equals(_tasks, value))
                {
                    return;
                }
                _tasks = value;
                OnPropertyChanged(nameof(Tasks));

            }
        }

        List<TaskViewModel> _inactiveTasks { get; set; }
        public List<TaskViewModel> InactiveTasks
        {
            get { return _inactiveTasks; }
            set
            {
                if (Equals(_inactiveTasks, value))
                {
                    return;
                }
                _inactiveTasks = value;
                OnPropertyChanged(nameof(InactiveTasks));

            }
        }

        List<TaskViewModel> taskToShow { get; set; }
        public List<TaskViewModel> TasksToShow
        {
            get { return taskToShow; }
            set
            {
                // The getter returns the same backing member, so this guard is a reference
                // comparison against the stored list, like the ones above.
                if (Equals(TasksToShow, value))
                {
                    return;
                }
                taskToShow = value;
                RaisePropertyChanged(() => TasksToShow);
                OnPropertyChanged(nameof(TasksToShow));
            }
        }

        List<Tag> _tags { get; set; }
        /// <summary>
        /// This private wrapper stores the list and raises notifications for both the public Tags
        /// and this private name.
        /// </summary>
        List<Tag> tags
        {
            get { return _tags; }
            set
            {
                if (Equals(_tags, value))
                {
                    return;
                }
                _tags = value;
                OnPropertyChanged(nameof(Tags));
                OnPropertyChanged(nameof(tags));
            }
        }

        public List<Tag> Tags
        {
            get { return tags; }
            set
            {
                if (Equals(Tags, value))
                {
                    return;
                }
                // The assignment goes through the private tags setter, which stores the list and
                // raises its own notifications before this setter raises Tags again.
                tags = value;
                RaisePropertyChanged(() => Tags);
                OnPropertyChanged(nameof(Tags));
            }
        }

        string _completionElapsedTime { get; set; }

        /// <summary>
        /// This is a plain stored string set from outside; it is not derived from FinishTime or
        /// StartTime in this class.
        /// </summary>
        public string CompletionElapsedTime
        {
            get { return _completionElapsedTime; }
            set
            {
                if (String.Equals(_completionElapsedTime, value))
                {
                    return;
                }
                _completionElapsedTime = value;
                OnPropertyChanged(nameof(CompletionElapsedTime));
            }
        }

        string _cancellationElapsedTime { get; set; }

        public string CancellationElapsedTime
        {
            get { return _cancellationElapsedTime; }
            set
            {
                if (String.Equals(_cancellationElapsedTime, value))
                {
                    return;
                }
                _cancellationElapsedTime = value;
                OnPropertyChanged(nameof(CancellationElapsedTime));
            }
        }
        #endregion

        /// <summary>
        /// The picker defaults are field initializers, evaluated once when the instance is built,
        /// not when the picker opens. MinDate is the construction moment and MaxDate is 365 days
        /// after it.
        /// </summary>
        DateTime minDate = DateTime.Now;
        public DateTime MinDate
        {
            get { return minDate; }
            set
            {
                if (DateTime.Equals(minDate, value))
                {
                    return;
                }
                minDate = value;
                OnPropertyChanged(nameof(MinDate));
                RaisePropertyChanged(() => MinDate);
            }
        }

        DateTime maxDate = DateTime.Now.AddDays(365);
        public DateTime MaxDate
        {
            get { return maxDate; }
            set
            {
                if (DateTime.Equals(maxDate, value))
                {
                    return;
                }
                maxDate = value;
                OnPropertyChanged(nameof(MaxDate));
                RaisePropertyChanged(() => MaxDate);
            }
        }

        DateTime selectedDate = DateTime.Now;
        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                if (DateTime.Equals(selectedDate, value))
                {
                    return;
                }
                selectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
                RaisePropertyChanged(() => SelectedDate);
            }
        }

        /// <summary>
        /// The time starts on the current hour with minutes and seconds at zero. An instance built
        /// at 14:37 starts at 14:00:00.
        /// </summary>
        TimeSpan selectedTime = new TimeSpan(DateTime.Now.Hour, 0, 0);
        public TimeSpan SelectedTime
        {
            get { return selectedTime; }
            set
            {
                if (TimeSpan.Equals(selectedTime, value))
                {
                    return;
                }
                selectedTime = value;
                OnPropertyChanged(nameof(SelectedTime));
                RaisePropertyChanged(() => SelectedTime);
            }
        }

        #region CancelReasonProperty
        /// <summary>
        /// The constructor must create this before AddValidation runs, because that method adds a
        /// rule to its Validations collection.
        /// </summary>
        ValidatableObject<string> _cancelReason;
        /// <summary>
        /// The order matters: _cancelReason is created first so that AddValidation has an object to
        /// attach the rule to.
        /// </summary>
        public PlanViewModel()
        {
            _cancelReason = new ValidatableObject<string>();
            Tasks = new List<TaskViewModel>();
            TasksToShow = new List<TaskViewModel>();
            AddValidation();
        }

        public ValidatableObject<string> CancelReason
        {
            get { return _cancelReason; }
            set
            {
                if (Equals(_cancelReason, value))
                {
                    return;
                }
                _cancelReason = value;
                OnPropertyChanged(nameof(CancelReason));
                RaisePropertyChanged(() => CancelReason);
            }
        }

        /// <summary>
        /// Only the cancellation reason is checked; no other plan field takes part in this result.
        /// </summary>
        public bool ValidatePlan()
        {
            return _cancelReason.Validate();
        }

        private void AddValidation()
        {
            // The culture is set before RequireReason is read, so the message uses the user's
            // language. The message is captured once here and does not follow later culture
            // changes.
            AppResources.Culture = Settings.CultureInfo;
            // Validate on CancelReason fails while its value is null or empty and reports this
            // message.
            _cancelReason.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequireReason });
        }
        #endregion

        /// <summary>
        /// The Schedule property is backed by this member; nullable so that an unscheduled plan
        /// holds null.
        /// </summary>
        DateTime? _scheduleDate { get; set; }

        public DateTime? Schedule
        {
            get { return _scheduleDate; }
            set
            {
                if (_scheduleDate == value)
                {
                    return;
                }
                _scheduleDate = value;
                OnPropertyChanged(nameof(Schedule));
            }
        }

        bool _repetitiveInstance;
        /// <summary>
        /// The repetition properties (RepetitiveInstance, Repetitive, Periodicity, RepeatAt,
        /// RepeatEnabled) are stored independently. Nothing here keeps them consistent with each
        /// other.
        /// </summary>
        public bool RepetitiveInstance
        {
            get { return _repetitiveInstance; }
            set
            {
                if (_repetitiveInstance == value)
                {
                    return;
                }
                _repetitiveInstance = value;
                OnPropertyChanged(nameof(RepetitiveInstance));
            }
        }

        bool _repetitive;
        public bool Repetitive
        {
            get { return _repetitive; }
            set
            {
                if (_repetitive == value)
                {
                    return;
                }
                _repetitive = value;
                OnPropertyChanged(nameof(Repetitive));
            }
        }

        string _periodicity;
        public string Periodicity
        {
            get { return _periodicity; }
            set
            {
                if (String.Equals(_periodicity, value))
                {
                    return;
                }
                _periodicity = value;
                OnPropertyChanged(nameof(Periodicity));
            }
        }

        string _repeatAt;
        public string RepeatAt
        {
            get { return _repeatAt; }
            set
            {
                if (String.Equals(_repeatAt, value))
                {
                    return;
                }
                _repeatAt = value;
                OnPropertyChanged(nameof(RepeatAt));
            }
        }

        bool _repeatEnabled;
        public bool RepeatEnabled
        {
            get { return _repeatEnabled; }
            set
            {
                if (_repeatEnabled == value)
                {
                    return;
                }
                _repeatEnabled = value;
                OnPropertyChanged(nameof(RepeatEnabled));
            }
        }


    }
}
