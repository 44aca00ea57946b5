// Stands in for Plugin.Toast.CrossToastPopUp: showing a toast raises Shown, which the Phone prints.
using System;
using Plugin.Toast.Abstractions;

namespace Plugin.Toast
{
    public class CrossToastPopUp
    {
        public static CrossToastPopUp Current { get; } = new CrossToastPopUp();

        // Hook for the Phone: raised with each toast message shown.
        public static event Action<string> Shown;

        public void ShowToastMessage(string message, ToastLength toastLength)
        {
            Shown?.Invoke(message);
        }
    }
}
