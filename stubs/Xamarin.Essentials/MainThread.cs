// Stands in for Xamarin.Essentials MainThread: forwards to Xamarin.Forms.Device, whose main thread the Phone pumps.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) =>
            Device.BeginInvokeOnMainThread(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) =>
            Device.InvokeOnMainThreadAsync(funcTask);
    }
}
