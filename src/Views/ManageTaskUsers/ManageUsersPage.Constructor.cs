/*
 * Supplies the page's parameterless constructor, which loads its compiled XAML layout.
 */
using Newtonsoft.Json;
using zenvevan.Models;
using zenvevan.Utils;
using zenvevan.ViewModels;
using zenvevan.ViewModels.ManageTaskUsers;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManageUsersPage : Base.BaseContentPage
	{
		public ManageUsersPage()
		{
			// Fields for named XAML elements are assigned during this call, so it must come before
			// any code that uses them.
			this.InitializeComponent();
		}
	}
}
