// Stands in for Rg.Plugins.Popup.Services.PopupNavigation: the stack of shown popup pages, which the Phone prints above the page.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => popupStack;

        /// <summary>
        /// Unlike the library, nothing is drawn or animated here: the page is only recorded and
        /// sent Appearing.
        /// </summary>
        public Task PushAsync(PopupPage page)
        {
            page.Parent = Application.Current;
            popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync()
        {
            if (popupStack.Count > 0)
                Remove(popupStack.Last());
            return Task.CompletedTask;
        }

        public Task PopAllAsync()
        {
            while (popupStack.Count > 0)
                Remove(popupStack.Last());
            return Task.CompletedTask;
        }

        void Remove(PopupPage page)
        {
            popupStack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}
