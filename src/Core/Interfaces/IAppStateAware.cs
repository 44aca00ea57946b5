/*
 * Async hooks for the application starting, going to sleep and resuming.
 */
using System.Threading.Tasks;

namespace zenvevan.Core.Interfaces
{
    public interface IAppStateAware
    {
        Task OnResumeApplicationAsync();

        Task OnSleepApplicationAsync();

        Task OnStartApplicationAsync();
    }
}
