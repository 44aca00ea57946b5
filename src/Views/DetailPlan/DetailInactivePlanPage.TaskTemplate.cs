/*
 * Builds in code the view tree for one task card on the inactive plan page, plus the nested view
 * for each assigned user's photo. TaskCardTemplate.LoadDataTemplate wraps a Frame in a padded
 * Grid. The Frame holds a three-row, five-column grid with a status color strip, a selection
 * checkbox, the task details, a completion time block and a repetition icon. Most values come from
 * bindings to the card's binding context. Resources are looked up on the owning page first, then
 * on the application. The assigned-users row uses a UserPhotoTemplate loader that gets the same
 * root and parentValues.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using zenvevan.Core.Helpers;
using zenvevan.Views.Base;

namespace zenvevan.Views.DetailPlan
{
	public partial class DetailInactivePlanPage : BaseContentPage
	{
		private sealed partial class TaskCardTemplate
		{
			/// <summary>
			/// Page that supplies resources and the tap handler; it must be assigned before
			/// LoadDataTemplate runs, because both FindResource and the Tapped subscription
			/// dereference it without a null check.
			/// </summary>
			internal DetailInactivePlanPage root;
			/// <summary>
			/// Not read here beyond being handed on to the user photo loader.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds a fresh tree on every call with nothing cached, so a DataTemplate can invoke
			/// it once per item.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var container = new Grid { Padding = new Thickness(20, 0, 20, 0) };
				// Each card gets its own name scope, so names inside one card cannot clash with
				// other cards or the page.
				NameScope.SetNameScope(container, new NameScope());

				var frame = new Frame
				{
					Margin = new Thickness(0, 5, 0, 5),
					Padding = new Thickness(0),
					CornerRadius = 5f,
					HasShadow = false,
					IsClippedToBounds = true
				};

				// Fixed rows of 20, 25 and 40 give every card the same 85-unit height; columns are
				// strip 5, checkbox 25, details star, clock 20, completion 55.
				var taskGrid = new Grid { Padding = new Thickness(0) };
				taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
				taskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
				taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
				taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
				taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
				taskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

				var statusBox = new BoxView();
				Grid.SetRowSpan(statusBox, 3);
				Grid.SetColumn(statusBox, 0);
				// FindResource fails if the converter key exists in neither the page nor the
				// application dictionary.
				statusBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("State", converter: (IValueConverter)FindResource("StatusTaskColorConverter")));
				taskGrid.Children.Add(statusBox);

				var checkboxArea = new StackLayout();
				Grid.SetColumn(checkboxArea, 1);
				// The checkbox shows only when NegativeConverter returns true for IsAutomated and
				// ShowCheckbox is also true; with no row set it sits in row 0.
				checkboxArea.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAutomated", converter: (IValueConverter)FindResource("NegativeConverter")));
				var checkboxHolder = new StackLayout();
				checkboxHolder.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowCheckbox"));
				var selectCheckBox = new CheckBox();
				// TwoWay so toggling the box writes back to IsSelected on the task item.
				selectCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected", BindingMode.TwoWay));
				selectCheckBox.Scale = 1.2;
				checkboxHolder.Children.Add(selectCheckBox);
				checkboxArea.Children.Add(checkboxHolder);
				taskGrid.Children.Add(checkboxArea);

				var detailsLayout = new StackLayout { Orientation = StackOrientation.Vertical };
				Grid.SetRowSpan(detailsLayout, 3);
				Grid.SetColumn(detailsLayout, 2);
				var detailTap = new TapGestureRecognizer();
				// The recognizer's own binding context becomes the task Id, which is what it
				// carries as sender into root.ViewDetailTask_Tapped.
				detailTap.SetBinding(BindableObject.BindingContextProperty, new Binding("Id"));
				detailTap.NumberOfTapsRequired = 1;
				detailTap.Tapped += root.ViewDetailTask_Tapped;
				detailsLayout.GestureRecognizers.Add(detailTap);

				var nameLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.TextColor = (Color)FindResource("p_DarkBlue");
				detailsLayout.Children.Add(nameLabel);

				var descriptionLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				// The resource must hold a boxed int, otherwise this cast throws.
				descriptionLabel.MaxLines = (int)FindResource("maxLines");
				descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
				descriptionLabel.TextColor = (Color)FindResource("p_DarkBlue");
				detailsLayout.Children.Add(descriptionLabel);

				var assignedLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
				var totalAssignedLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
				totalAssignedLabel.SetBinding(Label.TextProperty, new Binding("TotalAssignedUsers"));
				totalAssignedLabel.TextColor = (Color)FindResource("p_DarkBlue");
				totalAssignedLabel.VerticalOptions = LayoutOptions.Center;
				assignedLayout.Children.Add(totalAssignedLabel);

				var assignedUsersLayout = new StackLayout();
				assignedUsersLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AssignedUsers"));
				assignedUsersLayout.Orientation = StackOrientation.Horizontal;
				var userTemplateLoader = new UserPhotoTemplate();
				userTemplateLoader.parentValues = parentValues;
				userTemplateLoader.root = root;
				// Each item in AssignedUsers gets its own view from the loader's LoadDataTemplate
				// delegate.
				BindableLayout.SetItemTemplate(assignedUsersLayout, new DataTemplate(userTemplateLoader.LoadDataTemplate));
				assignedLayout.Children.Add(assignedUsersLayout);
				detailsLayout.Children.Add(assignedLayout);
				taskGrid.Children.Add(detailsLayout);

				var clockImage = new Image
				{
					Source = ImageSource.FromFile("clock.png"),
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 20
				};
				// Clock and completion text share the bottom row in columns 3 and 4, while the
				// repetition icon takes the top of column 4.
				Grid.SetRow(clockImage, 2);
				Grid.SetColumn(clockImage, 3);
				taskGrid.Children.Add(clockImage);

				var completionLayout = new StackLayout { Orientation = StackOrientation.Vertical };
				Grid.SetRow(completionLayout, 2);
				Grid.SetColumn(completionLayout, 4);

				var completionTimeLabel = new Label
				{
					FontSize = 8,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				completionTimeLabel.SetBinding(Label.TextProperty, new Binding("CompletionTimeStr"));
				completionTimeLabel.TextColor = (Color)FindResource("p_DarkBlue");
				completionTimeLabel.VerticalOptions = LayoutOptions.Center;
				completionLayout.Children.Add(completionTimeLabel);

				var toCompleteLabel = new Label
				{
					FontSize = 7,
					HorizontalOptions = LayoutOptions.Start
				};
				toCompleteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowToComplete"));
				// The translation is resolved once, when the card is built, with a null service
				// provider, and is a plain assignment rather than a binding.
				toCompleteLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "lblToComplete" }).ProvideValue(null);
				toCompleteLabel.TextColor = (Color)FindResource("p_DarkBlue");
				toCompleteLabel.VerticalOptions = LayoutOptions.Center;
				completionLayout.Children.Add(toCompleteLabel);
				taskGrid.Children.Add(completionLayout);

				var repetitiveImage = new Image { HeightRequest = 25 };
				Grid.SetRow(repetitiveImage, 0);
				Grid.SetColumn(repetitiveImage, 4);
				repetitiveImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Repetitive"));
				repetitiveImage.SetBinding(Image.SourceProperty, new Binding("Repetitive", converter: (IValueConverter)FindResource("RepetitiveTaskIconConverter")));
				repetitiveImage.WidthRequest = 25;
				taskGrid.Children.Add(repetitiveImage);

				frame.Content = taskGrid;
				container.Children.Add(frame);
				return container;
			}

			/// <summary>
			/// Page resources shadow application ones: a key defined on both resolves to the page's
			/// value.
			/// </summary>
			private object FindResource(string key)
			{
				if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
					return value;
				return Application.Current.Resources[key];
			}
		}

		private sealed partial class UserPhotoTemplate
		{
			internal DetailInactivePlanPage root;
			internal object[] parentValues;

			/// <summary>
			/// Delegates to CreateProfilePhotoTemplate and returns newly created content per call;
			/// root and parentValues are not read here.
			/// </summary>
			internal object LoadDataTemplate() => CreateProfilePhotoTemplate().CreateContent();
		}
	}
}
