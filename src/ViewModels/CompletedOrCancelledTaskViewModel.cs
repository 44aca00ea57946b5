/*
 * Gives tasks a status label based only on state. Every clock, warning and document behaviour is
 * inherited; only the timing comparisons of ActiveTimeLabel are replaced.
 */
namespace zenvevan.ViewModels
{
    using zenvevan.Models;
    using zenvevan.Models.Constants;
    using global::zenvevan.Resources;

    public class CompletedOrCancelledTaskViewModel : ActiveTaskViewModel
    {
        /// <summary>
        /// A started task always shows in progress, and a finished one always shows completed, even
        /// past its target. Held and cancelled tasks show "to complete" only when the target is
        /// above zero.
        /// </summary>
        public override string ActiveTimeLabel
        {
            get
            {
                var time = string.Empty;

                if (State == TaskState.Started)
                {
                    time = zenvevan.Resources.AppResources.lblInProgress;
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
                    time = zenvevan.Resources.AppResources.lblCompleted;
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
    }
}
