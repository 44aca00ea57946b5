// Stands in for Xamarin.Forms.Platform.Android's Platform and the plugins' native sides: pages
// become platform-enabled and appear/disappear as MainPage, navigation, flyout and modal stack
// change; alerts, action sheets and prompts are shown until answered; Rg popups, Connectivity,
// map clicks and the stand-ins' "shown" events (notifications, toasts, opened maps/URLs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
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
        readonly List<(EventInfo, Delegate)> listeners = new List<(EventInfo, Delegate)>();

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

            var shown = Attached(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage).ToList();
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

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly HashSet<string> tried = new HashSet<string>();

        /// <summary>A stand-in's type, by name: loaded from its assembly once, else looked for
        /// among the loaded assemblies.</summary>
        internal static Type FindType(string fullName, string assembly)
        {
            lock (types)
            {
                if (types.TryGetValue(fullName, out var t)) return t;
                if (tried.Add(fullName)) t = Type.GetType(fullName + ", " + assembly);
                t = t ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(x => x != null);
                if (t != null) types[fullName] = t;
                return t;
            }
        }

        static object PopupNavigation()
        {
            var t = FindType("Rg.Plugins.Popup.Services.PopupNavigation", "Rg.Plugins.Popup");
            return t?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }

        /// <summary>Rg popup pages shown above the page, bottom first.</summary>
        internal static IReadOnlyList<Page> PopupPages()
        {
            var nav = PopupNavigation();
            var stack = nav?.GetType().GetProperty("PopupStack")?.GetValue(nav) as IEnumerable;
            return stack?.Cast<Page>().ToList() ?? new List<Page>();
        }

        /// <summary>Back on a popup: a popup that overrides OnBackButtonPressed may keep itself,
        /// else it is popped.</summary>
        static void PopupBack(Page popup)
        {
            var own = popup.GetType().GetMethod("OnBackButtonPressed", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (own?.DeclaringType != typeof(Page) && popup.SendBackButtonPressed()) return;
            var nav = PopupNavigation();
            var pop = nav.GetType().GetMethods().First(m => m.Name == "PopAsync");
            pop.Invoke(nav, pop.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : (p.ParameterType == typeof(bool) ? (object)true : null)).ToArray());
        }

        static string SetNetworkAccess(string access)
        {
            var t = FindType("Xamarin.Essentials.Connectivity", "Xamarin.Essentials");
            var set = t?.GetMethod("SetNetworkAccess", BindingFlags.Public | BindingFlags.Static);
            if (set == null) return "no Connectivity.SetNetworkAccess (Xamarin.Essentials stand-in) in this app";
            set.Invoke(null, new[] { Enum.Parse(set.GetParameters()[0].ParameterType, access) });
            return null;
        }

        /// <summary>On Android a new MainPage gets a new platform: the modal pages pushed before
        /// it are gone.</summary>
        void DropModals()
        {
            var proxy = App.NavigationProxy;
            for (int n = proxy.ModalStack.Count; n > 0; n--)
                _ = proxy.PopModalAsync(false);
        }

        /// <summary>The phone's process ends: the app's subscriptions (MessagingCenter, the
        /// Connectivity event) go with it, and the network is back for the next phone.</summary>
        static void ForgetApp()
        {
            var all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            var clear = typeof(MessagingCenter).GetMethod("ClearSubscribers", all);
            clear?.Invoke(clear.IsStatic ? null : MessagingCenter.Instance, null);
            var connectivity = FindType("Xamarin.Essentials.Connectivity", "Xamarin.Essentials");
            connectivity?.GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
            SetNetworkAccess("Internet");
            // A new process opens its own database: App.Database is made again on first use.
            typeof(zenvevan.App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
        }

        static void MapClick(Element map, double latitude, double longitude)
        {
            var asm = map.GetType().Assembly;
            for (var t = map.GetType(); t != null; t = t.BaseType)
                if (t.FullName == "Xamarin.Forms.Maps.Map") asm = t.Assembly;
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            object position = Activator.CreateInstance(asm.GetType("Xamarin.Forms.Maps.Position"), latitude, longitude);
            var send = map.GetType().GetMethod("SendMapClicked", flags);
            if (send != null) { send.Invoke(map, new[] { position }); return; }
            object args = Activator.CreateInstance(asm.GetType("Xamarin.Forms.Maps.MapClickedEventArgs"), flags, null, new[] { position }, null);
            for (var t = map.GetType(); t != null; t = t.BaseType)
                if (t.GetField("MapClicked", flags)?.GetValue(map) is Delegate handler) { handler.DynamicInvoke(map, args); return; }
        }

        /// <summary>Prints what the stand-ins show the user (their public static events).</summary>
        void ListenToStandIns()
        {
            Listen("Plugin.LocalNotification.NotificationCenter", "Plugin.LocalNotification", "Shown", "notification");
            Listen("Plugin.Toast.CrossToastPopUp", "Plugin.Toast", "Shown", "toast");
            Listen("Xamarin.Essentials.Launcher", "Xamarin.Essentials", "Opened", "opened");
            Listen("Xamarin.Essentials.Map", "Xamarin.Essentials", "Opened", "opened map");
        }

        void Listen(string type, string assembly, string eventName, string label)
        {
            var ev = FindType(type, assembly)?.GetEvent(eventName, BindingFlags.Public | BindingFlags.Static);
            if (ev == null) return;
            var arg = ev.EventHandlerType.GetMethod("Invoke").GetParameters()[0].ParameterType;
            var handler = Delegate.CreateDelegate(ev.EventHandlerType, new Listener { Phone = this, Label = label },
                typeof(Listener).GetMethod(nameof(Listener.On)).MakeGenericMethod(arg));
            ev.AddEventHandler(null, handler);
            listeners.Add((ev, handler));
        }

        sealed class Listener
        {
            public Phone Phone;
            public string Label;

            public void On<T>(T value)
            {
                string text = value as string;
                if (text == null && value != null)
                {
                    var parts = new[] { "Title", "Subtitle", "Description" }
                        .Select(n => value.GetType().GetProperty(n)?.GetValue(value) as string).Where(s => !string.IsNullOrEmpty(s)).ToList();
                    text = parts.Count > 0 ? string.Join(" - ", parts) : value.ToString();
                }
                Phone.Notice(Label + ": " + text);
            }
        }

        void StopListening()
        {
            foreach (var (ev, handler) in listeners) ev.RemoveEventHandler(null, handler);
            listeners.Clear();
        }
    }
}
