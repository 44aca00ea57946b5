// Stands in for Xamarin.Forms.Platform.Android's Platform and the plugins' native sides: pages
// become platform-enabled and appear/disappear as MainPage, navigation, flyout and modal stack
// change; alerts, action sheets and prompts are shown until answered; Rg popups, Connectivity
// and the stand-ins' "shown" events (notifications, toasts, opened maps/URLs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Plugin.LocalNotification;
using Plugin.Toast;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using zenvevan.Core.Helpers;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>An alert, action sheet or prompt waiting for `answer`.</summary>
    public sealed class Dialog
    {
        public AlertArguments Alert;
        public ActionSheetArguments Sheet;
        public PromptArguments Prompt;

        public string Describe()
        {
            if (Alert != null)
                return "!! ALERT \"" + Alert.Title + "\": " + Alert.Message + "  -> answer " + string.Join(" / ", new[] { Alert.Accept, Alert.Cancel }.Where(b => b != null));
            if (Sheet != null)
                return "!! CHOOSE \"" + Sheet.Title + "\": " + string.Join(" / ", Options()) + "  -> answer one";
            return "!! PROMPT \"" + Prompt.Title + "\": " + Prompt.Message
                + (string.IsNullOrEmpty(Prompt.Placeholder) ? "" : " (" + Prompt.Placeholder + ")")
                + (string.IsNullOrEmpty(Prompt.InitialValue) ? "" : " [" + Prompt.InitialValue + "]")
                + "  -> answer TEXT, or answer " + (Prompt.Cancel ?? "") + " / nothing to cancel";
        }

        IEnumerable<string> Options() =>
            new[] { Sheet.Destruction }.Concat(Sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { Sheet.Cancel }).Where(b => b != null);

        /// <summary>Resolves the dialog; returns an error when the answer fits no button.</summary>
        public string Answer(string text)
        {
            text = (text ?? "").Trim();
            if (Alert != null)
            {
                if (Alert.Accept != null && string.Equals(text, Alert.Accept, StringComparison.OrdinalIgnoreCase)) Alert.SetResult(true);
                else if (Alert.Cancel != null && string.Equals(text, Alert.Cancel, StringComparison.OrdinalIgnoreCase) || Alert.Accept == null) Alert.SetResult(false);
                else return "answer " + Alert.Accept + " or " + Alert.Cancel;
            }
            else if (Sheet != null)
            {
                string choice = Options().FirstOrDefault(o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase));
                if (choice == null) return "answer one of: " + string.Join(" / ", Options());
                Sheet.SetResult(choice);
            }
            else
                Prompt.SetResult(text.Length == 0 || string.Equals(text, Prompt.Cancel, StringComparison.Ordinal) ? null : text);
            return null;
        }

        /// <summary>The back button dismisses it.</summary>
        public void Dismiss()
        {
            if (Alert != null) Alert.SetResult(false);
            else if (Sheet != null) Sheet.SetResult(Sheet.Cancel);
            else Prompt.SetResult(null);
        }
    }

    public sealed partial class Phone
    {
        readonly List<Page> appeared = new List<Page>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        Action stopListening;

        /// <summary>Alerts, action sheets and prompts waiting for an answer, oldest first.</summary>
        public IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }

        void ShowDialog(Dialog d)
        {
            lock (dialogs) dialogs.Add(d);
            loop.Enqueue(() => { });
        }

        void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => ShowDialog(new Dialog { Alert = a }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => ShowDialog(new Dialog { Sheet = a }));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => ShowDialog(new Dialog { Prompt = a }));
        }

        void UnsubscribeDialogs()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        /// <summary>The pages on screen, outermost first: through navigation pages, the flyout
        /// (when presented) or detail, and the current tab.</summary>
        internal static IEnumerable<Page> Chain(Page p)
        {
            for (; p != null; p = p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (p as IPageContainer<Page>)?.CurrentPage)
                yield return p;
        }

        /// <summary>The page on top: the last modal page, else MainPage.</summary>
        internal static Page Top(Application app)
        {
            var modals = app.NavigationProxy.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
        }

        // Pages attached to the window: on Android a flyout page holds its flyout and its detail.
        static IEnumerable<Page> Attached(Page p)
        {
            if (p == null) return Enumerable.Empty<Page>();
            var inner = p is FlyoutPage f ? Attached(f.Flyout).Concat(Attached(f.Detail)) : Attached((p as IPageContainer<Page>)?.CurrentPage);
            return new[] { p }.Concat(inner);
        }

        static IEnumerable<Page> AllPages(Page p) =>
            new[] { p }.Concat(((IElementController)p).LogicalChildren.OfType<Page>().SelectMany(AllPages));

        /// <summary>What the platform does after each change: every page it holds is enabled (so
        /// alerts show), pages that left the screen get Disappearing and new ones Appearing.
        /// True when anything was sent.</summary>
        bool SyncPages()
        {
            var app = Application.Current;
            if (app == null) return false;
            var modals = app.NavigationProxy.ModalStack;
            bool changed = false;
            foreach (var page in new[] { app.MainPage }.Concat(modals).Concat(PopupPages()).Where(p => p != null).SelectMany(AllPages))
                if (!page.IsPlatformEnabled) { page.IsPlatformEnabled = true; changed = true; }

            var shown = Attached(Top(app)).ToList();
            foreach (var page in appeared.Where(p => !shown.Contains(p)).Reverse().ToList())
            {
                appeared.Remove(page);
                page.SendDisappearing();
                changed = true;
            }
            foreach (var page in shown.Where(p => !appeared.Contains(p)).ToList())
            {
                appeared.Add(page);
                page.SendAppearing();
                changed = true;
            }
            return changed;
        }

        /// <summary>Rg popup pages shown above the page, bottom first.</summary>
        internal static IReadOnlyList<Page> PopupPages() => PopupNavigation.Instance.PopupStack.ToList();

        /// <summary>Back on a popup: a popup that overrides OnBackButtonPressed may keep itself,
        /// else it is popped.</summary>
        static void PopupBack(Page popup)
        {
            var own = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (own?.DeclaringType != typeof(Page) && popup.SendBackButtonPressed()) return;
            _ = PopupNavigation.Instance.PopAsync();
        }

        /// <summary>On Android a new MainPage gets a new platform: the modal pages pushed before
        /// it are gone.</summary>
        void DropModals()
        {
            var proxy = App.NavigationProxy;
            for (int n = proxy.ModalStack.Count; n > 0; n--)
                _ = proxy.PopModalAsync(false);
        }

        /// <summary>The session values Settings keeps in memory, as a new process has them.</summary>
        static readonly Dictionary<FieldInfo, object> settingsAtStart =
            typeof(Settings).GetFields(BindingFlags.NonPublic | BindingFlags.Static).ToDictionary(f => f, f => f.GetValue(null));

        /// <summary>The phone's process ends: the app's subscriptions (MessagingCenter, the
        /// Connectivity event) go with it, and the network is back for the next phone.</summary>
        static void ForgetApp()
        {
            var hidden = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", hidden).Invoke(null, null);
            typeof(Connectivity).GetField(nameof(Connectivity.ConnectivityChanged), hidden).SetValue(null, null);
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // A new process opens its own database (App.Database is made again on first use) and
            // starts with Settings' in-memory values as they were at the first start.
            typeof(zenvevan.App).GetField("database", hidden).SetValue(null, null);
            foreach (var f in settingsAtStart)
                f.Key.SetValue(null, f.Value);
        }

        /// <summary>Prints what the stand-ins show the user (their public static events).</summary>
        void ListenToStandIns()
        {
            Action<NotificationRequest> notification = r =>
            {
                var parts = new[] { r?.Title, r?.Description }.Where(t => !string.IsNullOrEmpty(t)).ToList();
                Notice("notification: " + (parts.Count > 0 ? string.Join(" - ", parts) : r?.ToString()));
            };
            Action<string> toast = t => Notice("toast: " + t), openedMap = t => Notice("opened map: " + t);
            NotificationCenter.Shown += notification;
            CrossToastPopUp.Shown += toast;
            Map.Opened += openedMap;
            stopListening = () =>
            {
                NotificationCenter.Shown -= notification;
                CrossToastPopUp.Shown -= toast;
                Map.Opened -= openedMap;
            };
        }
    }
}
