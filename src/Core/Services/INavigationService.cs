/*
 * Navigation contract keyed by view model type: a page is chosen by naming a ViewModelBase
 * subclass, optionally with a parameter, and the back stack can be trimmed.
 */
using zenvevan.ViewModels.Base;
using System.Threading.Tasks;

namespace zenvevan.Core.Services
{
    public interface INavigationService
    {
        ViewModelBase PreviousPageViewModel { get; }
        Task InitializeAsync();
        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;
        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;
        Task RemoveLastFromBackStackAsync();
        Task RemoveBackStackAsync();
    }
}
