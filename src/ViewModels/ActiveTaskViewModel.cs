/*
 * Presents a task's timing and attachments to a bound view. Start, end and planned-end times feed
 * computed strings for a count-up or countdown clock, a status label and a warning flag for the
 * last quarter of the target time. The clock and label read the inherited State and CompletionTime
 * (target minutes), and while a task runs they also read the local current time. So they change
 * only when a notification is raised: each time setter raises the computed properties that depend
 * on it, and ActiveTimeUpdate re-raises the clock and label. SetMaxAmountOfDocuments copies at
 * most four entries from DocumentList into DocumentsToShow.
 */
namespace zenvevan.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using zenvevan.Core.Extensions;
    using global::zenvevan.Core.Helpers;
    using zenvevan.Models;
    using zenvevan.Models.Constants;
    using zenvevan.Resources;

    public class ActiveTaskViewModel : TaskBaseViewModel
    {
        DateTime? activationTime;
        /// <summary>
        /// Stored only for display; none of the clock, label or warning calculations in this class
        /// read it.
        /// </summary>
        public DateTime? ActivationTime
        {
            get
            {
                return activationTime;
            }
            set
            {
                if (this.activationTime == value)
                    return;
                activationTime = value;
                OnPropertyChanged(nameof(this.ActivationTime));
            }
        }

        DateTime? startTime;
        public DateTime? StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                // Every clock, label and warning reads StartTime, so a change refreshes all five
                // computed properties before its own name.
                if (this.startTime == value)
                    return;
                startTime = value;
                OnPropertyChanged(nameof(this.ActiveTime));
                OnPropertyChanged(nameof(this.ActiveTimeCCPlan));
                OnPropertyChanged(nameof(this.ActiveTimeLabel));
                OnPropertyChanged(nameof(this.SoonToExpire));
                OnPropertyChanged(nameof(this.ActiveTimeLabelCCPlan));
                OnPropertyChanged(nameof(this.StartTime));
            }
        }

        DateTime? endTime;
        public DateTime? EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                // ActiveTimeLabelCCPlan is not raised here because it reads PlanEndTime, not
                // EndTime.
                if (this.endTime == value)
                    return;
                endTime = value;
                OnPropertyChanged(nameof(this.ActiveTime));
                OnPropertyChanged(nameof(this.ActiveTimeCCPlan));
                OnPropertyChanged(nameof(this.ActiveTimeLabel));
                OnPropertyChanged(nameof(this.SoonToExpire));
                OnPropertyChanged(nameof(this.EndTime));
            }
        }

        DateTime? planEndTime;
        public DateTime? PlanEndTime
        {
            get
            {
                return planEndTime;
            }
            set
            {
                // Only the plan-based clock and label read PlanEndTime, so only those two are
                // refreshed.
                if (this.planEndTime == value)
                    return;
                planEndTime = value;
                OnPropertyChanged(nameof(this.ActiveTimeCCPlan));
                OnPropertyChanged(nameof(this.ActiveTimeLabelCCPlan));
                OnPropertyChanged(nameof(this.PlanEndTime));
            }
        }

        /// <summary>
        /// Gives hours:minutes:seconds while a task runs, and the ToCustomHourMinutes text of a
        /// duration in the other states. Hours are total hours, so they can exceed 23. Any case
        /// that lacks the values it needs keeps "00:00:00".
        /// </summary>
        public string ActiveTime
        {
            get
            {
                var actTime = "00:00:00";
                if (State == TaskState.Started)
                {
                    // With no target, the clock counts up from StartTime to EndTime, or to the
                    // current time while EndTime is null. For example, a start 26h 5m 3s ago gives
                    // "26:05:03". A null CompletionTime matches neither this test nor the > 0
                    // test, so it keeps the default.
                    if (CompletionTime == 0)
                    {
                        if (StartTime != null)
                        {
                            if (EndTime != null)
                            {
                                TimeSpan timeSpan = EndTime.Value.Subtract(StartTime.Value);

                                // Math.Abs shows only the size of a negative span, such as an end
                                // before the start, without minus signs.
                                actTime = Math.Abs((int)timeSpan.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                        Math.Abs(timeSpan.Minutes).ToString().PadLeft(2, '0') + ":" +
                                        Math.Abs(timeSpan.Seconds).ToString().PadLeft(2, '0');
                            }
                            else
                            {
                                var t = DateTime.Now.Subtract(this.StartTime.Value);
                                actTime = Math.Abs((int)t.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                        Math.Abs(t.Minutes).ToString().PadLeft(2, '0') + ":" +
                                        Math.Abs(t.Seconds).ToString().PadLeft(2, '0');
                            }
                        }
                    }
                    else if (CompletionTime > 0)
                    {
                        // With a target, the clock counts down from the target minutes, using
                        // elapsed time up to EndTime, or up to now while EndTime is unset.
                        if (StartTime != null)
                        {
                            TimeSpan completionSpan = new TimeSpan(0, CompletionTime.Value, 0);
                            TimeSpan actualTimespan = DateTime.Now.Subtract(this.StartTime.Value);

                            if (EndTime != null)
                            {
                                actualTimespan = this.EndTime.Value.Subtract(StartTime.Value);
                            }
                            // The seconds field is rest minus the elapsed seconds. rest is 59
                            // while time remains and 0 once overdue, when the field becomes the
                            // elapsed seconds. Example: target 30 with 10:20 elapsed leaves 19:40
                            // and shows "00:19:39"; 35:20 elapsed leaves -5:20 and shows
                            // "00:05:20" of overrun.
                            var rest = 59d;

                            if (actualTimespan > completionSpan)
                            {
                                rest = 0;
                            }

                            var currentTimeSpan = completionSpan.Subtract(actualTimespan);

                            actTime = Math.Abs((int)currentTimeSpan.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                    Math.Abs(currentTimeSpan.Minutes).ToString().PadLeft(2, '0') + ":" +
                                    Math.Abs(rest - actualTimespan.Seconds).ToString().PadLeft(2, '0');
                        }
                    }
                }
                else if (State == TaskState.OnHold)
                {
                    // A held task shows its whole target rather than any elapsed time.
                    if (CompletionTime > 0)
                    {
                        actTime = new TimeSpan(0, CompletionTime.Value, 0).ToCustomHourMinutes();
                    }
                }
                else if (State == TaskState.Finished)
                {
                    // A finished task shows its actual duration from start to end.
                    if (StartTime != null && EndTime != null)
                    {
                        actTime = (EndTime.Value.Subtract(StartTime.Value)).ToCustomHourMinutes();
                    }
                }
                else if (State == TaskState.Cancelled)
                {
                    // A cancelled task shows the whole target, the same as a held one.
                    if (CompletionTime > 0)
                    {
                        actTime = new TimeSpan(0, CompletionTime.Value, 0).ToCustomHourMinutes();
                    }
                }

                return actTime;
            }
        }

        /// <summary>
        /// Uses the same hours:minutes:seconds layout, but a running task shows the planned span
        /// from StartTime to PlanEndTime. It never reads the current time, so it needs no periodic
        /// refresh.
        /// </summary>
        public string ActiveTimeCCPlan
        {
            get
            {
                var actTime = "00:00:00";
                if (State == TaskState.Started)
                {
                    // Both Started branches produce the same planned span. A null or negative
                    // CompletionTime, or a missing StartTime or PlanEndTime, leaves "00:00:00".
                    if (CompletionTime == 0)
                    {
                        if (StartTime != null)
                        {
                            if (PlanEndTime != null)
                            {
                                TimeSpan timeSpan = PlanEndTime.Value.Subtract(StartTime.Value);

                                actTime = Math.Abs((int)timeSpan.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                        Math.Abs(timeSpan.Minutes).ToString().PadLeft(2, '0') + ":" +
                                        Math.Abs(timeSpan.Seconds).ToString().PadLeft(2, '0');
                            }
                        }
                    }
                    else if (CompletionTime > 0)
                    {
                        if (StartTime != null)
                        {
                            if (PlanEndTime != null)
                            {
                                TimeSpan completionSpan = PlanEndTime.Value.Subtract(StartTime.Value);

                                actTime = Math.Abs((int)completionSpan.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                       Math.Abs(completionSpan.Minutes).ToString().PadLeft(2, '0') + ":" +
                                       Math.Abs(completionSpan.Seconds).ToString().PadLeft(2, '0');
                            }
                        }
                    }
                }
                else if (State == TaskState.OnHold)
                {
                    if (CompletionTime > 0)
                    {
                        // The target minutes are formatted directly; for example, 90 gives
                        // "01:30:00".
                        TimeSpan completionTime = new TimeSpan(0, CompletionTime.Value, 0);

                        actTime = Math.Abs((int)completionTime.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                      Math.Abs(completionTime.Minutes).ToString().PadLeft(2, '0') + ":" +
                                      Math.Abs(completionTime.Seconds).ToString().PadLeft(2, '0');
                    }
                }
                else if (State == TaskState.Finished)
                {
                    if (StartTime != null && EndTime != null)
                    {
                        // The actual duration, for example a 2h 3m 4s run gives "02:03:04".
                        TimeSpan execTime = EndTime.Value.Subtract(StartTime.Value);

                        actTime = Math.Abs((int)execTime.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                      Math.Abs(execTime.Minutes).ToString().PadLeft(2, '0') + ":" +
                                      Math.Abs(execTime.Seconds).ToString().PadLeft(2, '0');
                    }
                }
                else if (State == TaskState.Cancelled)
                {
                    if (CompletionTime > 0)
                    {
                        TimeSpan completionTime = new TimeSpan(0, CompletionTime.Value, 0);

                        actTime = Math.Abs((int)completionTime.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                      Math.Abs(completionTime.Minutes).ToString().PadLeft(2, '0') + ":" +
                                      Math.Abs(completionTime.Seconds).ToString().PadLeft(2, '0');
                    }
                }

                return actTime;
            }
        }

        /// <summary>
        /// Picks the status text from AppResources by state and returns an empty string when no
        /// case matches. It is virtual so a subclass can replace the timing comparisons.
        /// </summary>
        public virtual string ActiveTimeLabel
        {
            get
            {
                var time = string.Empty;
                if (State == TaskState.Started)
                {
                    if (CompletionTime == 0)
                    {
                        // A target of 0 means the task has no deadline, so it only shows in
                        // progress.
                        time = zenvevan.Resources.AppResources.lblInProgress;
                    }
                    else if (CompletionTime != null)
                    {
                        // A non-null, nonzero target is compared in seconds with the elapsed time.
                        // A target above the elapsed time gives remaining, or soon to expire
                        // inside the warning window of SoonToExpire. Elapsed time equal to or past
                        // the target gives overdue.
                        if (this.StartTime != null)
                        {
                            var completionSpan = new TimeSpan(0, CompletionTime.Value, 0);

                            var prevActiveTimeInSeconds = completionSpan.TotalSeconds;

                            var calcTimeInSeconds = this.EndTime == null
                                                        ? DateTime.Now.Subtract(this.StartTime.Value).TotalSeconds
                                                        : this.EndTime.GetValueOrDefault().Subtract(this.StartTime.Value).TotalSeconds;

                            if (prevActiveTimeInSeconds > calcTimeInSeconds && !SoonToExpire)
                            {
                                time = zenvevan.Resources.AppResources.lblRemaining;
                            }
                            else if (prevActiveTimeInSeconds > calcTimeInSeconds && SoonToExpire)
                            {
                                time = zenvevan.Resources.AppResources.lblSoonToExpire;
                            }
                            else
                            {
                                time = zenvevan.Resources.AppResources.lblOverdue;
                            }
                        }
                    }
                }
                else if (State == TaskState.OnHold)
                {
                    if (CompletionTime > 0)
                    {
                        time = zenvevan.Resources.AppResources.lblToComplete;
                    }
                }
                else if (State == TaskState.Finished)
                {
                    if (this.StartTime != null && this.EndTime != null)
                    {
                        var actualTimeSpan = this.EndTime.GetValueOrDefault().Subtract(this.StartTime.Value);

                        // Completed when the target in minutes exceeds the actual duration, or
                        // when there is no target. For target 30, a 29.5-minute run is completed
                        // and an exactly 30-minute run is overdue. A null CompletionTime fails
                        // both tests and shows overdue.
                        if (CompletionTime > actualTimeSpan.TotalMinutes || CompletionTime == 0)
                        {
                            time = zenvevan.Resources.AppResources.lblCompleted;
                        }
                        else
                        {
                            time = zenvevan.Resources.AppResources.lblOverdue;
                        }
                    }
                }
                else if (State == TaskState.Cancelled)
                {
                    if (CompletionTime > 0)
                    {
                        time = zenvevan.Resources.AppResources.lblToComplete;
                    }
                }

                return time;
            }
        }

        /// <summary>
        /// True only for a started task with a positive target and a start time, when elapsed
        /// seconds lie from 75% of the target up to, but not including, the target. Example: target
        /// 40 min is 2400 s, so it warns from 1800 s until just before 2400 s; at 2400 s or later
        /// ActiveTimeLabel shows overdue instead.
        /// </summary>
        public bool SoonToExpire
        {
            get
            {
                if (State == TaskState.Started)
                {
                    if (CompletionTime != null && CompletionTime.Value > 0)
                    {
                        if (this.StartTime != null)
                        {
                            var completionSpan = new TimeSpan(0, CompletionTime.Value, 0);

                            var prevActiveTimeInSeconds = completionSpan.TotalSeconds;

                            var calcTimeInSeconds = this.EndTime == null
                                                        ? DateTime.Now.Subtract(this.StartTime.Value).TotalSeconds
                                                        : this.EndTime.GetValueOrDefault().Subtract(this.StartTime.Value).TotalSeconds;

                            var limitToWarn = prevActiveTimeInSeconds * 0.75;

                            if (prevActiveTimeInSeconds > calcTimeInSeconds && calcTimeInSeconds >= limitToWarn)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Status text for the planned schedule. It judges the span from StartTime to PlanEndTime
        /// against the target, rather than live elapsed time. For a started task it does so only
        /// once TaskCompleted is true.
        /// </summary>
        public string ActiveTimeLabelCCPlan
        {
            get
            {

                // Runs on every read and sets the static culture of AppResources, so later
                // AppResources lookups anywhere also use the configured culture.
                zenvevan.Resources.AppResources.Culture = Settings.CultureInfo;

                var labelText = string.Empty;
                // 75% of the target in seconds (minutes × 60 × 0.75); for example, 40 minutes
                // gives 1800. It is null when CompletionTime is null, which makes every comparison
                // below false and leaves the label empty.
                var resultCompl75 = CompletionTime * 60 * 0.75;


                if (State == TaskState.Started)
                {
                    if (!TaskCompleted)
                    {
                        labelText = zenvevan.Resources.AppResources.lblInProgress;
                    }
                    else
                    {
                        if (CompletionTime == 0)
                        {
                            labelText = zenvevan.Resources.AppResources.lblInProgress;
                        }
                        else
                        {
                            if (this.StartTime != null && this.PlanEndTime != null)
                            {
                                var timeToGoneEmp = this.PlanEndTime.Value.Subtract(this.StartTime.Value);


                                // The three tests are independent. With target 40, a planned span
                                // of 25 min (1500 s) gives remaining, 35 min (2100 s) gives soon
                                // to expire, and 45 min gives overdue. Exactly 40 min matches none
                                // and leaves the label empty.
                                if (CompletionTime > timeToGoneEmp.TotalMinutes && timeToGoneEmp.TotalSeconds < resultCompl75)
                                {
                                    labelText = zenvevan.Resources.AppResources.lblRemaining;
                                }
                                if (CompletionTime > timeToGoneEmp.TotalMinutes && timeToGoneEmp.TotalSeconds >= resultCompl75)
                                {
                                    labelText = zenvevan.Resources.AppResources.lblSoonToExpire;
                                }
                                if (CompletionTime < timeToGoneEmp.TotalMinutes)
                                {
                                    labelText = zenvevan.Resources.AppResources.lblOverdue;
                                }
                            }
                        }
                    }
                }
                else if (State == TaskState.OnHold)
                {
                    if (CompletionTime > 0)
                    {
                        labelText = zenvevan.Resources.AppResources.lblToComplete;
                    }
                }
                else if (State == TaskState.Finished)
                {
                    // A finished task is always completed here, whatever its duration, unlike
                    // ActiveTimeLabel.
                    labelText = zenvevan.Resources.AppResources.lblCompleted;

                }
                else if (State == TaskState.Cancelled)
                {
                    if (CompletionTime > 0)
                    {
                        labelText = zenvevan.Resources.AppResources.lblToComplete;
                    }
                }

                RaisePropertyChanged(() => labelText);

                return labelText;
            }
        }

        /// <summary>
        /// Re-raises the clock and the status label so a view re-reads them. Both getters read the
        /// current time while running, and nothing in this class refreshes them as time passes.
        /// SoonToExpire and the plan-based values are not raised here.
        /// </summary>
        public void ActiveTimeUpdate()
        {
            this.RaisePropertyChanged(() => ActiveTime);
            this.RaisePropertyChanged(() => ActiveTimeLabel);
        }
        bool taskCompleted;
        /// <summary>
        /// Gates the Started branch of ActiveTimeLabelCCPlan, so a change also refreshes that
        /// label.
        /// </summary>
        public bool TaskCompleted
        {
            get { return taskCompleted; }
            set
            {
                if (taskCompleted == value)
                {
                    return;
                }

                taskCompleted = value;
                this.OnPropertyChanged(nameof(this.ActiveTimeLabelCCPlan));
                this.OnPropertyChanged(nameof(this.TaskCompleted));


            }
        }


        /// <summary>
        /// This flag, and OnTime, NeedAssistance and CompleteTime below, are plain stored values;
        /// the time calculations in this class neither set nor read them.
        /// </summary>
        bool isOverdue;
        public bool IsOverdue
        {
            get { return isOverdue; }
            set
            {
                if (isOverdue == value)
                {
                    return;
                }

                isOverdue = value;
                this.OnPropertyChanged(nameof(this.IsOverdue));
            }
        }

        bool onTime;
        public bool OnTime
        {
            get { return onTime; }
            set
            {
                if (onTime == value)
                {
                    return;
                }

                onTime = value;
                this.OnPropertyChanged(nameof(this.OnTime));
            }
        }
        bool needAssistance;
        public bool NeedAssistance
        {
            get { return needAssistance; }
            set
            {
                if (needAssistance == value)
                {
                    return;
                }

                needAssistance = value;
                this.OnPropertyChanged(nameof(this.NeedAssistance));
            }
        }
        string completeTime;
        public string CompleteTime
        {
            get { return completeTime; }
            set
            {
                if (completeTime == value)
                {
                    return;
                }

                completeTime = value;
                this.OnPropertyChanged(nameof(this.CompleteTime));
            }
        }

        /// <summary>
        /// Starts as an empty collection that SetMaxAmountOfDocuments fills in place, so a bound
        /// view sees additions through the collection's own change events. Only replacing the whole
        /// instance raises DocumentsToShow.
        /// </summary>
        ObservableCollection<Document> documentsToShow = new ObservableCollection<Document>();
        public ObservableCollection<Document> DocumentsToShow
        {
            get { return documentsToShow; }
            set
            {
                if (Equals(documentsToShow, value))
                {
                    return;
                }

                documentsToShow = value;
                this.OnPropertyChanged(nameof(this.DocumentsToShow));
            }
        }

        int chatMessagesCount;
        /// <summary>
        /// Private view of the counter: a change raises both the public and the private names.
        /// </summary>
        int totalChatMessages
        {
            get
            {
                return chatMessagesCount;
            }
            set
            {
                if (chatMessagesCount == value)
                {
                    return;
                }

                chatMessagesCount = value;
                OnPropertyChanged(nameof(this.TotalChatMessages));
                OnPropertyChanged(nameof(this.totalChatMessages));
            }
        }

        public int TotalChatMessages
        {
            get
            {
                return totalChatMessages;
            }
            set
            {
                // Assigning the private property already raises TotalChatMessages, and the two
                // calls after it notify again, so one change yields repeated notifications for the
                // same name.
                if (this.TotalChatMessages == value)
                {
                    return;
                }

                totalChatMessages = value;
                RaisePropertyChanged(() => TotalChatMessages);
                OnPropertyChanged(nameof(this.TotalChatMessages));
            }
        }

        int unreadChatMessagesCount;
        /// <summary>
        /// Same arrangement as the chat total, used here for the unread count.
        /// </summary>
        int totalUnreadChatMessages
        {
            get
            {
                return unreadChatMessagesCount;
            }
            set
            {
                if (unreadChatMessagesCount == value)
                {
                    return;
                }

                unreadChatMessagesCount = value;
                OnPropertyChanged(nameof(this.TotalUnreadChatMessages));
                OnPropertyChanged(nameof(this.totalUnreadChatMessages));
            }
        }

        public int TotalUnreadChatMessages
        {
            get
            {
                return totalUnreadChatMessages;
            }
            set
            {
                if (this.TotalUnreadChatMessages == value)
                {
                    return;
                }

                totalUnreadChatMessages = value;
                RaisePropertyChanged(() => TotalUnreadChatMessages);
                OnPropertyChanged(nameof(this.TotalUnreadChatMessages));
            }
        }

        /// <summary>
        /// Starts the inherited lists empty so SetMaxAmountOfDocuments can query DocumentList
        /// before any documents are loaded.
        /// </summary>
        public ActiveTaskViewModel()
        {
            AssignedUserList = new List<UserAssignedBaseViewModel>();
            DocumentList = new List<Document>();
            TagList = new List<string>();
        }

        /// <summary>
        /// Shows at most four documents, split by whether the name ends with ApiConstants.PdfExt (a
        /// case-sensitive, culture-sensitive EndsWith). Two or more of one kind alone gives up to
        /// four of it; two or more of both gives two of each. Two or more of one kind with at most
        /// one of the other gives three plus one. One of each, or a single document, shows what
        /// exists. Every Document needs a non-null Name. Documents are appended without clearing,
        /// so a second call adds duplicates.
        /// </summary>
        public void SetMaxAmountOfDocuments()
        {
            var pdfs = DocumentList.Where(d => d.Name.EndsWith(ApiConstants.PdfExt)).ToList();
            var others = DocumentList.Where(d => !d.Name.EndsWith(ApiConstants.PdfExt)).ToList();

            // For example, 5 PDFs and no others shows the first four PDFs; 3 PDFs and 1 other
            // shows three PDFs, then the other.
            if (pdfs.Count >= 2 && others.Count == 0)
            {
                IncludeDocumentsToSHow(pdfs.Take(4));
            }
            else if (others.Count >= 2 && pdfs.Count == 0)
            {
                IncludeDocumentsToSHow(others.Take(4));
            }
            else if (pdfs.Count >= 2 && others.Count >= 2)
            {
                IncludeDocumentsToSHow(pdfs.Take(2));
                IncludeDocumentsToSHow(others.Take(2));
            }
            else if (pdfs.Count >= 2 && others.Count <= 1)
            {
                IncludeDocumentsToSHow(pdfs.Take(3));
                IncludeDocumentsToSHow(others.Take(1));
            }
            else if (others.Count >= 2 && pdfs.Count <= 1)
            {
                IncludeDocumentsToSHow(others.Take(3));
                IncludeDocumentsToSHow(pdfs.Take(1));
            }
            else if (pdfs.Count == 1 && others.Count == 1)
            {
                // With one of each, the non-PDF document comes first.
                IncludeDocumentsToSHow(others);
                IncludeDocumentsToSHow(pdfs);
            }
            else if (pdfs.Count == 1 && others.Count == 0)
            {
                IncludeDocumentsToSHow(pdfs);
            }
            else if (others.Count == 1 && pdfs.Count == 0)
            {
                IncludeDocumentsToSHow(others);
            }
            else
            {
                // With no documents nothing is added, so the collection raises no change event of
                // its own; this notification still lets a view refresh.
                RaisePropertyChanged(() => DocumentsToShow);
            }
        }

        /// <summary>
        /// Adds documents in enumeration order, which keeps the source order within each kind.
        /// </summary>
        void IncludeDocumentsToSHow(IEnumerable<Document> documents)
        {
            foreach (var doc in documents)
            {
                DocumentsToShow.Add(doc);
            }
        }
    }
}
