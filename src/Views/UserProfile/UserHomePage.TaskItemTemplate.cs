/*
 * Builds, in code, the view for one task card on the user home page, plus a nested template that
 * shows each assigned user as a small round photo. TaskCardTemplate.LoadDataTemplate nests an
 * ExpandableGroupView, an outer padded grid, a rounded white frame and a four-column inner grid,
 * and binds the labels and images to properties of the item's binding context. Colors and
 * converters are looked up by key, first in root's resources and then in the application's, and
 * the tap command comes from an element found by name on root. So root must be set before
 * LoadDataTemplate runs, and the card passes the same root on to the photo template.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using XFExpandableListView.Cells;

namespace zenvevan.Views.UserProfile
{
	public partial class UserHomePage : zenvevan.Views.Base.BaseContentPage
	{
		private sealed partial class TaskCardTemplate
		{
			/// <summary>
			/// Page whose resources and named elements the template resolves against; when it is
			/// null, resource lookup falls back to application resources only.
			/// </summary>
			internal UserHomePage root;

			internal object LoadDataTemplate()
			{
				var groupView = new ExpandableGroupView();

				var outerGrid = new Grid
				{
					Margin = new Thickness(20.0, 0.0, 20.0, 0.0),
					Padding = new Thickness(10.0, 10.0, 10.0, 0.0),
					BackgroundColor = (Color)FindStaticResource("p_DarkBlue")
				};

				var taskFrame = new Frame
				{
					Padding = new Thickness(0.0, 2.0, 2.0, 2.0),
					BackgroundColor = Color.White,
					CornerRadius = 8f,
					HasShadow = false,
					IsClippedToBounds = true
				};

				var tapGesture = new TapGestureRecognizer();
				// The command is taken from the binding context of the element named ContentPage
				// on root, so it is the page's command rather than one on the task item.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.GoToTaskCommand", source: FindReference("ContentPage")));
				// The path "." passes the bound task item itself as the command parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				tapGesture.NumberOfTapsRequired = 1;
				taskFrame.GestureRecognizers.Add(tapGesture);

				// Columns are the status stripe (5), the details (star), the clock (20) and the
				// indicators and active time (60); the rows add up to a fixed height of 85.
				var taskGrid = new Grid
				{
					Padding = new Thickness(0.0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = 5 },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = 20 },
						new ColumnDefinition { Width = 60 }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = 20 },
						new RowDefinition { Height = 25 },
						new RowDefinition { Height = 40 }
					}
				};

				var statusBox = new BoxView
				{
					Margin = new Thickness(0.0, -2.0, 0.0, -2.0)
				};
				Grid.SetRowSpan(statusBox, 3);
				Grid.SetColumn(statusBox, 0);
				// The stripe's color comes from the item's State, passed through the
				// StatusTaskColorConverter resource.
				statusBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("State", converter: (IValueConverter)FindStaticResource("StatusTaskColorConverter")));
				taskGrid.Children.Add(statusBox);

				var indicatorLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.Start,
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetRow(indicatorLayout, 0);
				Grid.SetColumn(indicatorLayout, 3);

				var chatImage = new Image
				{
					Source = "chat.png",
					WidthRequest = 20.0
				};
				indicatorLayout.Children.Add(chatImage);

				var unreadMessagesLabel = new Label
				{
					FontSize = 8,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start
				};
				unreadMessagesLabel.SetBinding(Label.TextProperty, new Binding("TotalUnreadChatMessages"));
				indicatorLayout.Children.Add(unreadMessagesLabel);

				var needAssistanceImage = new Image
				{
					Source = "needAssistance.png",
					WidthRequest = 20.0
				};
				needAssistanceImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("NeedAssitence"));
				indicatorLayout.Children.Add(needAssistanceImage);
				taskGrid.Children.Add(indicatorLayout);

				var detailsLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				// The text column spans all three rows, so its name, description and assignee line
				// are not limited to a single row's height.
				Grid.SetRowSpan(detailsLayout, 3);
				Grid.SetColumn(detailsLayout, 1);

				var nameLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation,
					TextColor = (Color)FindStaticResource("p_DarkBlue")
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				detailsLayout.Children.Add(nameLabel);

				var descriptionLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					LineBreakMode = LineBreakMode.TailTruncation,
					MaxLines = 2,
					TextColor = (Color)FindStaticResource("p_DarkBlue")
				};
				descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
				detailsLayout.Children.Add(descriptionLabel);

				var assignedLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};

				var assignedCountLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					TextColor = (Color)FindStaticResource("p_DarkBlue"),
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 100.0
				};
				assignedCountLabel.SetBinding(Label.TextProperty, new Binding("TotalAssignedUsers"));
				assignedLayout.Children.Add(assignedCountLabel);

				var assignedUsersLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				assignedUsersLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AssignedUsersForUsers"));
				var assignedUserTemplate = new AssignedUserPhotoTemplate();
				assignedUserTemplate.root = root;
				// The template is built from a delegate, so LoadDataTemplate runs once per
				// assigned user and each user gets a fresh image.
				BindableLayout.SetItemTemplate(assignedUsersLayout, new DataTemplate(assignedUserTemplate.LoadDataTemplate));
				assignedLayout.Children.Add(assignedUsersLayout);
				detailsLayout.Children.Add(assignedLayout);
				taskGrid.Children.Add(detailsLayout);

				var clockImage = new Image
				{
					Source = "clock.png",
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 20.0
				};
				// Row 2 of column 2 puts the clock next to the active-time labels in column 3.
				Grid.SetRow(clockImage, 2);
				Grid.SetColumn(clockImage, 2);
				taskGrid.Children.Add(clockImage);

				var activeTimeLayout = new StackLayout
				{
					Orientation = StackOrientation.Vertical
				};
				Grid.SetRow(activeTimeLayout, 2);
				Grid.SetColumn(activeTimeLayout, 3);

				var activeTimeValueLabel = new Label
				{
					FontSize = 8,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					TextColor = (Color)FindStaticResource("p_DarkBlue"),
					VerticalOptions = LayoutOptions.Center
				};
				activeTimeValueLabel.SetBinding(Label.TextProperty, new Binding("ActiveTime"));
				activeTimeLayout.Children.Add(activeTimeValueLabel);

				var activeTimeCaptionLabel = new Label
				{
					FontSize = 7,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					TextColor = (Color)FindStaticResource("p_DarkBlue"),
					VerticalOptions = LayoutOptions.Center
				};
				activeTimeCaptionLabel.SetBinding(Label.TextProperty, new Binding("ActiveTimeLabel"));
				activeTimeLayout.Children.Add(activeTimeCaptionLabel);
				taskGrid.Children.Add(activeTimeLayout);

				taskFrame.Content = taskGrid;
				outerGrid.Children.Add(taskFrame);
				groupView.Content = outerGrid;
				return groupView;
			}

			/// <summary>
			/// A page resource wins over an application resource with the same key. A missing key
			/// throws, and because the call sits inside LoadDataTemplate, that error appears when a
			/// card is created.
			/// </summary>
			private object FindStaticResource(string key)
			{
				if (root is VisualElement page && page.Resources != null && page.Resources.TryGetValue(key, out var pageValue))
				{
					return pageValue;
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				{
					return appValue;
				}
				throw new InvalidOperationException("StaticResource not found for key " + key);
			}

			/// <summary>
			/// Returns null when root is not an Element, and in that case the tap binding has no
			/// source element.
			/// </summary>
			private object FindReference(string name)
			{
				if (root is Element page)
				{
					return page.FindByName<object>(name);
				}
				return null;
			}
		}

		private sealed partial class AssignedUserPhotoTemplate
		{
			internal UserHomePage root;

			internal object LoadDataTemplate()
			{
				var picture = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					HeightRequest = 20,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 20
				};
				picture.SetBinding(CachedImage.SourceProperty, "PicUrl");
				// CircleTransformation crops the picture to a circle before it is drawn in the 20
				// by 20 area.
				picture.Transformations.Add(new CircleTransformation());
				return picture;
			}
		}
	}
}
