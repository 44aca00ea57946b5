/*
 * Builds, in code, the row template for a list of assigned users: each row is a ViewCell with a
 * 40x40 photo, a name-and-phone column and an active switch, bound by property name to
 * UserAssignedBaseViewModel.
 */
using zenvevan.Resx;
using zenvevan.ViewModels;
using zenvevan.Views.Base;
using zenvevan.Views.OtherContent.TaskViews.PopupPages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManageUsersPage : BaseContentPage
	{
		public ManageUsersPage()
		{
			InitializeComponent();
		}

		// Item layout for one assigned user: photo, name, phone and active state.
		private static DataTemplate CreateUserItemTemplate()
		{
			// The factory runs for each realized cell, so every row gets its own controls, bound
			// against that row's item.
			return new DataTemplate(() =>
			{
				var photo = new Image
				{
					WidthRequest = 40,
					HeightRequest = 40,
					Aspect = Aspect.AspectFill
				};
				// nameof makes a renamed view-model property fail the build instead of silently at
				// runtime.
				photo.SetBinding(Image.SourceProperty, nameof(UserAssignedBaseViewModel.ProfilePhotoUrl));

				var name = new Label();
				name.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Name));

				var phone = new Label();
				phone.SetBinding(Label.TextProperty, nameof(UserAssignedBaseViewModel.Phone));

				var active = new Switch { VerticalOptions = LayoutOptions.Center };
				// IsToggled binds two-way by default, so toggling writes back to Active.
				active.SetBinding(Switch.IsToggledProperty, nameof(UserAssignedBaseViewModel.Active));

				// FillAndExpand gives the text column the width left by the photo and switch,
				// pushing the switch right.
				var texts = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = { name, phone }
				};

				var row = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(10, 5),
					Children = { photo, texts, active }
				};

				return new ViewCell { View = row };
			});
		}
	}
}
