/*
 * Loads an active plan by id from the plan service and refreshes the page from it, binding the
 * plan, filtering its tasks, and enabling the task buttons. The busy indicator is hidden on every
 * path. Failures show a generic alert, except a PlanServicesException wrapping a cancelled task,
 * which ends quietly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Resources;
using zenvevan.Views.Base;
using Xamarin.Forms;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailActivePlanPage : BaseContentPage
    {
        #region Methods

        public async Task UpdateData(int id)
        {
            try
            {
                this.ShowIndicator(true);
                this.ClearStatusFilterFlags();

                var response = await planServices.GetActivePlanByIdAsync(id);

                // A null response throws here, so the general catch shows the generic error
                // instead of leaving an empty page.
                this.BindingContext = response ?? throw new ApplicationException();
                Plan = response;

                this.lblViewDocs.IsVisible = Plan.HasDocuments;

                TaskToShow = response.Tasks;
                // Tasks with State 1 are left out of the displayed list, while TaskToShow keeps
                // every task from the response.
                Plan.TasksToShow = TaskToShow.Where(t => t.State != 1).ToList();

                Plan.ShowStatusFiler = true;
                GetTagList();

                Settings.PlanTypeIcon = Plan.Icon;
                this.lblTotalTasks.Text = $"{Plan.TotalActiveTasks} {AppResources.lblTasks}";
                this.btnActiveTask.IsEnabled = true;
                this.btnInactiveTask.IsEnabled = true;

                this.UpdateTimeLabels();
                this.ShowIndicator(false);
            }
            catch (PlanServicesException ex)
            {
                this.ShowIndicator(false);

                // Cancellation surfaces as the inner exception, so cancelled loads skip the alert.
                if (!(ex.InnerException is TaskCanceledException))
                {
                    await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
                }
            }
            catch (Exception)
            {
                this.ShowIndicator(false);
                await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        #endregion
    }
}
