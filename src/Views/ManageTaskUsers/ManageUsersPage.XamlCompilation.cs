using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenvevan.Models;
using System.Net.Http;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using MvvmHelpers;
using zenvevan.ViewModels;
using zenvevan.Views.AllSelectionPage;
using zenvevan.Views.Base;
using Plugin.Settings;
using zenvevan.Extensions;
using Plugin.Settings.Abstractions;

namespace zenvevan.Views.ManageTaskUsers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageUsersPage : BaseContentPage
    {
    }
}
