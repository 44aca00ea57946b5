/*
 * Loads a plan by id into the page and builds the tappable tag chips shown with it. ReloadData
 * fetches the plan, keeps its full task list in TaskToShow while only tasks whose State is not 1
 * are shown, then binds the plan and enables the two task filter buttons. The tag template takes
 * its color and converter from FindStaticResource, which checks the page's resources before the
 * application's.
 */
using System;
using System.Linq;
using zenvevan.Core;
using zenvevan.Views.Base;
using zenvevan.ViewModels;

using System.Threading.Tasks;

using Microcharts;
using Microcharts.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Models;
using zenvevan.Core.Helpers;
using zenvevan.Views.CustomControls;
using zenvevan.Resources;
using zenvevan.Core.Services;
using FFImageLoading.Forms;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailCompletedPlanPage : BaseContentPage
    {

        async Task ReloadData(int id)
        {
            try
            {
                // The indicator is turned off on every path, including both catch blocks.
                ShowIndicator(true);
                planServices = new PlanServices();
                Plan = await planServices.GetActivePlanByIdAsync(id);

                lblViewDocs.IsVisible = Plan.HasDocuments;


                // Keeps every task so the filter buttons can later pick another subset from the
                // full list.
                TaskToShow = Plan.Tasks;

                //Only show the active statut at the begining
                Plan.TasksToShow = TaskToShow.Where(t => t.State != 1).ToList();

                Plan.ShowStatusFiler = true;

                GetTagList();

                Settings.PlanTypeIcon = Plan.Icon;

                // Binding happens only after the plan and its shown tasks are set, so the page
                // never binds a half-filled plan.
                BindingContext = Plan;

                lblTotalTasks.Text = $"{Plan.TotalActiveTasks} {AppResources.lblTasks}";
                // The filter buttons are enabled only after a successful load; a failure leaves
                // them as they were.
                btnActiveTask.IsEnabled = true;
                btnInactiveTask.IsEnabled = true;
                ShowIndicator(false);
            }
            catch (PlanServicesException ex)
            {
                ShowIndicator(false);

                // A cancelled request ends quietly, with no alert.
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

        DataTemplate CreateTagTemplate()
        {
            return new DataTemplate(() =>
            {
                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)FindStaticResource("p_DarkBlue")
                };
                tagLabel.SetBinding(Label.TextProperty, "TagName");

                var tagTapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tagTapGestureRecognizer.Tapped += TagFilter_Tapped;
                tagLabel.GestureRecognizers.Add(tagTapGestureRecognizer);

                var tagFrame = new Frame
                {
                    Padding = new Thickness(3),
                    CornerRadius = 5,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Content = tagLabel
                };
                // The background follows IsSelected through the converter, so changing a tag's
                // selection recolors its chip.
                tagFrame.SetBinding(VisualElement.BackgroundColorProperty, "IsSelected", converter: (IValueConverter)FindStaticResource("SelectedTagColorConverter"));

                return tagFrame;
            });
        }

        object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // Falls back to application-wide resources when the page's own dictionary lacks the
            // key.
            return Application.Current.Resources[key];
        }
    }
}
