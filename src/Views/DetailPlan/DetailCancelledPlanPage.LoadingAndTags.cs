/*
 * Loads one plan by id through the plan service and puts it on screen, and builds the template for
 * its tags. LoadPlan shows the busy indicator, drops archived tasks from the displayed list,
 * builds the tag list and binds the page to the plan. Any failure ends in a generic alert, except
 * a cancelled request. Each tag becomes a tappable label inside a frame whose colour follows the
 * tag's selection. Styling values are looked up on the page first, then in the application.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using zenvevan.Core;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using Xamarin.Forms;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailCancelledPlanPage : BaseContentPage
    {
        public async Task LoadPlan(int id)
        {
            // Set first so that every AppResources string read below, including the alert texts,
            // uses the saved culture.
            AppResources.Culture = Settings.CultureInfo;

            try
            {
                ShowIndicator(true);

                Plan = new PlanViewModel();

                Plan = await planServices.GetActivePlanByIdAsync(id);

                lblViewDocs.IsVisible = Plan.HasDocuments;

                TaskToShow = Plan.Tasks;

                // Only the filtered list holds no archived tasks; TaskToShow keeps the full list
                // from the service.
                Plan.TasksToShow = TaskToShow.Where(t => (t.State != TaskState.Archive)).ToList();

                Plan.ShowStatusFiler = true;

                GetTagList();

                Settings.PlanTypeIcon = Plan.Icon;

                BindingContext = Plan;

                // For example, 5 active tasks gives "5 " followed by the localized lblTasks text.
                lblTotalTasks.Text = String.Format("{0} {1}", Plan.TotalActiveTasks, AppResources.lblTasks);

                // The task buttons are enabled only after a load succeeds.
                btnActiveTask.IsEnabled = true;
                btnInactiveTask.IsEnabled = true;
                ShowIndicator(false);
            }
            catch (PlanServicesException ex)
            {
                ShowIndicator(false);

                // A cancelled request returns without an alert; the indicator is already hidden.
                if (ex.InnerException is TaskCanceledException)
                    return;

                await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
            catch (Exception ex)
            {
                ShowIndicator(false);
                await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        private DataTemplate CreateTagTemplate()
        {
            // The factory runs once for each item, so every tag gets its own label and tap
            // recognizer.
            return new DataTemplate(() =>
            {
                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizer.Tapped += TagFilter_Tapped;

                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)GetStaticResource("p_DarkBlue")
                };
                tagLabel.SetBinding(Label.TextProperty, "TagName");
                tagLabel.GestureRecognizers.Add(tapGestureRecognizer);

                var tagFrame = new Frame
                {
                    Padding = new Thickness(3),
                    CornerRadius = 5,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = tagLabel
                };
                // The frame's background follows the item's IsSelected value, passed through the
                // converter from resources.
                tagFrame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)GetStaticResource("SelectedTagColorConverter")));

                return tagFrame;
            });
        }

        private object GetStaticResource(string key)
        {
            // A key on the page wins over the application key of the same name; the application
            // lookup has no further fallback.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
