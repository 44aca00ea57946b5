/*
 * Loads a completed or cancelled task by its id whenever the page appears and fills the page from
 * it. The fetched view model becomes the binding context, and the document, repetition and map
 * sections are shown or hidden to match its data while a spinner runs. Periodicity, stored as
 * comma-separated day numbers, is rendered as Spanish or English day names joined with a repeat
 * time. Errors show a generic alert, except a service error caused by cancellation, which is
 * ignored. Two item templates build views for profile photos and documents, resolving converters
 * from page resources before application resources.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Extensions;
using zenvevan.Core.Helpers;
using zenvevan.Models;
using zenvevan.Models.Constants;
using zenvevan.Resources;
using zenvevan.ViewModels;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.Tasks.CompletedPlan
{
    public partial class CompletedPlanTaskPage
    {
        /// <summary>
        /// Runs on every appearance, so the task is fetched again each time the page returns to
        /// view.
        /// </summary>
        protected async override void OnAppearing()
        {
            activityIndicator.IsRunning = true;
            taskService = new TaskServices();

            try
            {
                var task = await taskService.GetTaskById<CompletedOrCancelledTaskViewModel>(IdTask);
                this.activeTaskViewModel = task;

                // The page's planEndTime replaces whatever value the fetched model carries.
                this.activeTaskViewModel.PlanEndTime = planEndTime;
                lblTaskName.Text = this.activeTaskViewModel.Name;
                this.TaskName = this.activeTaskViewModel.Name;
                BindingContext = this.activeTaskViewModel;

                // Runs before DocumentsToShow is read below.
                this.activeTaskViewModel.SetMaxAmountOfDocuments();

                // A null DocumentsToShow makes the comparison false, so the file list, its viewer
                // and the separator are all hidden.
                bool documentsExist = this.activeTaskViewModel.DocumentsToShow?.Count > 0;
                slyViewFiles.IsVisible = documentsExist;
                slyListFiles.IsVisible = documentsExist;
                bvwDocsSeparator.IsVisible = documentsExist;

                if (!string.IsNullOrEmpty(activeTaskViewModel.Periodicity))
                {
                    StringBuilder periodicity = new StringBuilder();

                    // Each entry must parse as an integer, or the general catch shows the error
                    // alert. For "1,3", each number is cast to the day enum and written with a
                    // trailing ", ". A number with no enum member prints as the number itself.
                    foreach (string day in activeTaskViewModel.Periodicity.Split(','))
                    {
                        // Spanish names are used if either the language or the culture setting is
                        // Spanish.
                        if (Settings.DefaultLanguaje == ApiConstants.LanguajeEs || Settings.DefaultCulture == ApiConstants.CultureEs)
                        {
                            periodicity.Append($"{(PeriodicityDayEs)int.Parse(day)}, ");
                        }
                        else
                        {
                            periodicity.Append($"{(PeriodicityDayEn)int.Parse(day)}, ");
                        }
                    }

                    // Removes the final ", ". Because Periodicity is non-empty, Split yields at
                    // least one entry, so at least two characters were appended.
                    periodicity.Length -= 2;


                    string repetition = string.Empty;
                    // A non-repetitive task keeps an empty time after the day list.
                    if (activeTaskViewModel.Repetitive)
                    {
                        // An instance shows its Schedule as a short time, which is null if
                        // Schedule is null. A repetition template shows its RepeatAt text.
                        if (activeTaskViewModel.RepetitiveInstance)
                            repetition = activeTaskViewModel.Schedule?.ToString(ApiConstants.ShortHoursFormat);
                        else
                            repetition = activeTaskViewModel.RepeatAt;
                    }

                    repetionDayslbl.Text = string.Format(AppResources.X1AtX2, periodicity, repetition);

                    if (activeTaskViewModel.Schedule != null)
                    {
                        // Uses the same Spanish test as the day names, so the date wording matches
                        // them.
                        var cultureInfo = Settings.DefaultLanguaje == ApiConstants.LanguajeEs || Settings.DefaultCulture == ApiConstants.CultureEs ?
                                                            System.Globalization.CultureInfo.CreateSpecificCulture(ApiConstants.CultureEs) : System.Globalization.CultureInfo.CreateSpecificCulture(ApiConstants.CultureEn);

                        if (activeTaskViewModel.RepetitiveInstance)
                        {
                            // A set ActivationTime selects the past-tense "was activated" text,
                            // otherwise the future-tense text.
                            repetionDaysDescriptionlbl.Text = activeTaskViewModel.ActivationTime != null ? activeTaskViewModel.Schedule.TranslateDate(AppResources.ThisTaskWasActivatedOnXAtX, cultureInfo) : activeTaskViewModel.Schedule.TranslateDate(AppResources.ThisTaskWillActivateOnXAtX, cultureInfo);
                        }
                        else
                        {
                            repetionDaysDescriptionlbl.Text = activeTaskViewModel.Schedule.TranslateDate(AppResources.RepetitionWillActivateOnXAtX, cultureInfo);
                        }
                    }
                }

                DetailsTask();

                // The no-location label and the three map areas always have opposite visibility.
                if (activeTaskViewModel.HasLocation)
                {
                    lblNoLocation.IsVisible = false;
                    SpaceMap.IsVisible = true;
                    ViewMap_iOS.IsVisible = true;
                    MapArea.IsVisible = true;
                }
                else
                {
                    lblNoLocation.IsVisible = true;
                    SpaceMap.IsVisible = false;
                    ViewMap_iOS.IsVisible = false;
                    MapArea.IsVisible = false;
                }


                activityIndicator.IsRunning = false;
            }
            catch (TaskServicesException ex)
            {
                activityIndicator.IsRunning = false;

                // A cancelled request ends silently, with no alert.
                if (ex?.InnerException is System.Threading.Tasks.TaskCanceledException)
                {
                    //Do nothing
                }
                else
                {
                    // Resets the resource culture so the alert uses the current language setting.
                    AppResources.Culture = Settings.CultureInfo;

                    await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
                }
            }
            catch (Exception ex)
            {
                activityIndicator.IsRunning = false;

                AppResources.Culture = Settings.CultureInfo;
                await DisplayAlert(AppResources.MessageGenericTitle, AppResources.MessageGenericError, AppResources.MessageCloseButton);
            }
        }

        /// <summary>
        /// Item template showing a user's profile photo cut as a circle.
        /// </summary>
        DataTemplate ProfilePhotoTemplate => new DataTemplate(() =>
        {
            // A 30 by 30 image that keeps its aspect ratio, vertically centred.
            var photo = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30
            };
            photo.SetBinding(CachedImage.SourceProperty, "ProfilePhotoUrl");
            // Crops the loaded photo to a circle.
            photo.Transformations.Add(new CircleTransformation());
            return photo;
        });

        /// <summary>
        /// Item template showing a document's type icon above its name.
        /// </summary>
        DataTemplate DocumentTemplate => new DataTemplate(() =>
        {
            var layout = new StackLayout { Orientation = StackOrientation.Vertical };

            var icon = new Image { HeightRequest = 20, WidthRequest = 20 };
            // A converter maps the document's Name to an icon source.
            icon.SetBinding(Image.SourceProperty, new Binding("Name", converter: FindConverter("PdfPngIconConverter")));
            layout.Children.Add(icon);

            var name = new Label { FontSize = 8 };
            name.SetBinding(Label.TextProperty, "Name");
            layout.Children.Add(name);

            return layout;
        });

        /// <summary>
        /// Looks in the page's resources first, then falls back to the application's resources. A
        /// key found in neither place fails at the application lookup, and a value that is not an
        /// IValueConverter fails at the cast.
        /// </summary>
        IValueConverter FindConverter(string key)
        {
            if (Resources.TryGetValue(key, out var converter))
                return (IValueConverter)converter;

            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
