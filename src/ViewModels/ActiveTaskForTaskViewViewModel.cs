/*
 * Picks the status label shown for a task from its State, its CompletionTime in minutes and, for
 * started tasks, the time elapsed since StartTime. Started tasks get in-progress, remaining,
 * soon-to-expire or overdue labels. Finished tasks get the completed label, while on-hold and
 * cancelled tasks get the to-complete label only when a completion time is set.
 */
using System;
using zenvevan.Resources;
using zenvevan.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using zenvevan.Core.Extensions;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class ActiveTaskForTaskViewViewModel : ActiveTaskViewModel
    {
        public override string ActiveTimeLabel
        {
            get
            {
                var timeLabel = string.Empty;
                if (State == Models.TaskState.Started)
                {
                    // A zero CompletionTime skips the timing comparison entirely, so no start time
                    // is needed.
                    if (CompletionTime == 0)
                    {
                        timeLabel = AppResources.lblInProgress;
                    }
                    
                    else if (StartTime != null)
                    {
                        // Minutes become seconds, so 90 gives 5400; the int cast drops any
                        // fraction of a minute first.
                        var completionTime = new TimeSpan(0, (int) CompletionTime, 0).TotalSeconds;
                        // An open task is measured up to now; a task with EndTime is measured over
                        // its closed interval.
                        var realTime = (EndTime == null ? DateTime.Now.Subtract((DateTime) StartTime) : (DateTime) EndTime - (DateTime) StartTime).TotalSeconds;
                        // If elapsed equals or exceeds the limit, control reaches the else branch,
                        // so 5400 allowed against 6000 elapsed yields overdue.
                        if (completionTime > realTime && !SoonToExpire)
                        {
                            timeLabel = AppResources.lblRemaining;
                        }
                        else if (completionTime > realTime && SoonToExpire)
                        {
                            timeLabel = AppResources.lblSoonToExpire;
                        }
                        else
                        {
                            timeLabel = AppResources.lblOverdue;
                        }
                    }
                }
                else if (State == Models.TaskState.OnHold)
                {
                    if (CompletionTime > 0)
                    {
                        timeLabel = AppResources.lblToComplete;
                    }
                }
                else if (State == Models.TaskState.Finished)
                {
                    timeLabel = AppResources.lblCompleted;
                }
                else if (State == Models.TaskState.Cancelled)
                {
                    if (CompletionTime > 0)
                    {
                        timeLabel = AppResources.lblToComplete;
                    }
                }
                // Stays empty when no branch assigns, e.g. Started with a nonzero limit but no
                // StartTime, or any other state.
                return timeLabel;
            }
        }
    }
}
