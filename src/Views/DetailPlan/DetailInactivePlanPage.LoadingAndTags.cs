/*
 * Fetches an inactive plan's detail from the plan service and binds it to the page, after deriving
 * a sorted, deduplicated tag list from its automated tasks and setting the visibility of the
 * document and tag-filter labels. The busy indicator is shown before the request and hidden on
 * success or any caught failure. Failures show a generic alert, except service errors wrapping a
 * cancelled task, which pass silently. Tag chips come from a code-built template whose background
 * follows each tag's selection and whose taps go to TagFilter_Tapped.
 */
using zenvevan.Resources;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.DetailPlan
{
    public partial class DetailInactivePlanPage : BaseContentPage
    {
        private async Task LoadPlan(int idPlan)
        {
            try
            {
                this.ShowIndicator(true);

                InactivePlanViewModel plan = await planServices.InactivePlanDetail(idPlan);
                this.Plan = plan;

                lblViewDocs.IsVisible = this.Plan.HasDocuments;

                // The page starts by listing automated tasks; only these tasks feed the tag list
                // below.
                this.Plan.TasksToShow = this.Plan.AutomatedTasks;

                // Tags are flattened from every task, made distinct by name and start unselected,
                // so tasks tagged [b, a] and [a] yield chips a, b.
                this.Plan.Tags = this.Plan.AutomatedTasks.Select(t => t.TagList).SelectMany(l => l).Distinct().Select(t => new Models.Tag() { TagName = t, IsSelected = false }).OrderBy(t => t.TagName).ToList();

                lblTagsFilter.IsVisible = this.Plan.Tags.Count != 0;

                Core.Helpers.Settings.PlanTypeIcon = this.Plan.Icon;

                // The task buttons are enabled only after a successful load.
                btnAutomatedTask.IsEnabled = true;
                btnNonAutomatedTask.IsEnabled = true;

                // Binding is set after Tags and TasksToShow are filled, so bindings see the
                // prepared plan.
                this.BindingContext = this.Plan;

                this.ShowIndicator(false);
            }
            catch (Core.PlanServicesException ex)
            {
                this.ShowIndicator(false);

                // A cancelled request needs no alert.
                if (ex.InnerException is TaskCanceledException)
                {
                    //Do nothing
                }
                else
                {
                    await this.DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
                }
            }
            catch (Exception ex)
            {
                this.ShowIndicator(false);
                await this.DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }

        }

        private DataTemplate CreateTagTemplate()
        {
            return new DataTemplate(() =>
            {
                var tagFrame = new Frame
                {
                    Padding = new Thickness(3),
                    CornerRadius = 5f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.End,
                    IsClippedToBounds = true
                };
                // The converter turns the bound IsSelected flag into the chip's background color.
                tagFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("SelectedTagColorConverter")));

                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    TextColor = (Color)FindStaticResource("p_DarkBlue")
                };
                tagLabel.SetBinding(Label.TextProperty, "TagName");

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGesture.Tapped += TagFilter_Tapped;
                // The tap is attached to the label, not the frame, so taps on the padding do
                // nothing.
                tagLabel.GestureRecognizers.Add(tapGesture);

                tagFrame.Content = tagLabel;
                return tagFrame;
            });
        }

        private object FindStaticResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            // Page resources take precedence; otherwise the key is read from the application
            // dictionary.
            return Application.Current.Resources[key];
        }
    }
}
