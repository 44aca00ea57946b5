/*
 * Shows a page for one task: the constructor builds a view model from the task's name, plan status
 * and id and binds the page to it. Initialization awaits the view model's Init, and two click
 * handlers hide the success and error notices.
 */
using Plugin.FilePicker.Abstractions;
using zenvevan.Models;
using zenvevan.ViewModels.ManageTaskUsers;
using zenvevan.Views.Base;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageUsersPage : BaseContentPage
    {
        private readonly ManageUsersPageViewModel manageUsersPageViewModel;
        public ManageUsersPage(string taskName, int idTask, PlanStatus planStatus)
        {

            InitializeComponent();
            ForceRefreshOnAppearing = true;
            // Plan status comes before the id here, unlike in this constructor's own parameters.
            manageUsersPageViewModel = new ManageUsersPageViewModel(taskName, planStatus, idTask);
            BindingContext = manageUsersPageViewModel;
        }

        protected override async Task DoInitialize()
        {
            await manageUsersPageViewModel.Init();
        }

        private void btnCloseModal_Clicked(object sender, EventArgs e)
        {
            // Only the flag changes, so the notice is hidden through its binding.
            manageUsersPageViewModel.IsSuccessVisible = false;
        }

        protected void OnErrorClose_Clicked(object sender, EventArgs e)
        {
            manageUsersPageViewModel.IsErrorVisible = false;
        }
    }
}
