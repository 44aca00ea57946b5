// Stands in for the phone's touch screen, keyboard and hardware buttons, and for what reaches the
// phone from outside (push notifications, the network going away): one typed command each.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Map = Xamarin.Forms.Maps.Map;

namespace Phone
{
    public sealed partial class Phone
    {
        public const string Help =
            "commands: type N text | tap N [lat,lng] | pick N value | refresh N | back | menu | answer TEXT | push [payload] | offline | online | sleep | resume | screen | quit";

        /// <summary>Runs one command on the main thread; returns a message for the user or null.</summary>
        string Execute(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1);

            if (background && verb != "sleep" && verb != "screen")
            {
                background = false;
                App.SendResume();
                if (verb == "resume") return null;
            }
            Dialog dialog = Dialogs.FirstOrDefault();
            switch (verb)
            {
                case "screen":
                    return null;
                case "answer":
                    if (dialog == null) return "nothing to answer";
                    string error = dialog.Answer(rest);
                    if (error == null) lock (dialogs) dialogs.Remove(dialog);
                    return error;
                case "push":
                    Notice("push notification" + (rest.Length > 0 ? ": " + rest : ""));
                    MessagingCenter.Send<object, string>(this, "notification", rest);
                    return null;
                case "offline":
                    Connectivity.SetNetworkAccess(NetworkAccess.None);
                    return null;
                case "online":
                    Connectivity.SetNetworkAccess(NetworkAccess.Internet);
                    return null;
                case "sleep":
                    if (background) return "the app is already in the background";
                    background = true;
                    App.SendSleep();
                    return "the app is in the background";
                case "resume":
                    return "the app is already in the foreground";
            }
            if (dialog != null)
            {
                if (verb != "back") return "answer first";
                dialog.Dismiss();
                lock (dialogs) dialogs.Remove(dialog);
                return null;
            }
            switch (verb)
            {
                case "back": return Back();
                case "menu": return Menu();
                case "tap":
                case "type":
                case "pick":
                case "refresh":
                    var parts = rest.Split(new[] { ' ' }, 2);
                    if (!int.TryParse(parts[0], out int n)) return verb + " N ...: N is the element's number";
                    string arg = parts.Length > 1 ? parts[1] : "";
                    var target = Find(n, out string missing);
                    if (target == null) return missing;
                    return verb == "tap" ? Tap(target, arg) : verb == "type" ? TypeText(target, arg) : verb == "pick" ? Pick(target, arg) : Refresh(target);
            }
            return Help;
        }

        Target Find(int n, out string error)
        {
            Target t;
            lock (gate) t = shown.FirstOrDefault(x => x.Number == n);
            error = null;
            if (t == null) { error = "there is no " + n + " on the screen"; return null; }
            bool still = ScreenPrinter.Render(this).Targets.Any(x =>
                x.Kind == t.Kind && x.Element == t.Element && x.Owner == t.Owner && Equals(x.Item, t.Item));
            if (!still) { error = n + " is no longer on the screen"; return null; }
            return t;
        }

        string Back()
        {
            var popups = PopupPages();
            if (popups.Count > 0) { PopupBack(popups[popups.Count - 1]); return null; }
            var flyout = Chain(Top(App)).OfType<FlyoutPage>().LastOrDefault();
            if (flyout != null && flyout.IsPresented) { flyout.IsPresented = false; return null; }
            if (Top(App).SendBackButtonPressed()) return null;
            if (App.NavigationProxy.ModalStack.Count > 0) { _ = App.NavigationProxy.PopModalAsync(); return null; }
            background = true;
            App.SendSleep();
            return "back on the first page: the app went to the background (any command brings it back)";
        }

        string Menu()
        {
            var flyout = Chain(Top(App)).OfType<FlyoutPage>().LastOrDefault();
            if (flyout == null) return "there is no menu here";
            flyout.IsPresented = !flyout.IsPresented;
            return null;
        }

        /// <summary>
        /// Every TapGestureRecognizer on the view fires on one tap, whatever its
        /// NumberOfTapsRequired. On a device, a recognizer that needs two taps ignores a single
        /// one.
        /// </summary>
        static bool FireTap(View view)
        {
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0) return false;
            foreach (var tap in taps) tap.SendTapped(view);
            return true;
        }

        /// <summary>What a user's edit does: focus, the new value, unfocus.</summary>
        static void Enter(VisualElement v, BindableProperty property, object value)
        {
            var controller = (IElementController)v;
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            controller.SetValueFromRenderer(property, value);
            // The field loses focus as soon as the value is set. On a device it stays focused,
            // with the keyboard open, until the user leaves it.
            controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        string Tap(Target t, string arg)
        {
            switch (t.Kind)
            {
                case "toolbar":
                    var item = (ToolbarItem)t.Element;
                    if (!item.IsEnabled) return t.Number + " is disabled";
                    ((IMenuItemController)item).Activate();
                    return null;
                case "tab":
                    ((TabbedPage)t.Owner).CurrentPage = (Page)t.Element;
                    return null;
                case "item":
                case "header":
                    return TapItem(t);
            }
            var e = t.Element;
            if (e is VisualElement ve && !ve.IsEnabled) return t.Number + " is disabled";
            switch (e)
            {
                // Only Clicked is raised. On a device, tapping a Button also raises Pressed and
                // Released before Clicked.
                case Button b: b.SendClicked(); return null;
                case ImageButton ib: ib.SendClicked(); return null;
                case Switch s: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c: c.IsChecked = !c.IsChecked; return null;
                case RadioButton r: r.IsChecked = true; return null;
                case InputView _: return "to write in it: type " + t.Number + " text";
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                case Slider _:
                case Stepper _:
                    return "to choose: pick " + t.Number + " value";
            }
            if (e is Map map)
            {
                var ll = arg.Split(',');
                if (ll.Length != 2 || !double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                    || !double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
                    return "tap " + t.Number + " LAT,LNG (a map is tapped at a place)";
                map.SendMapClicked(new Position(lat, lng));
                return null;
            }
            // A tap reaches the nearest gesture up the tree, within its list item.
            for (Element x = e; x != null && !(x is Page) && !(x is Cell) && !(x is ItemsView) && !(x is ListView); x = x.Parent)
                if (FireTap(x as View)) return null;
            if (t.InItem != null) return TapItem(t.InItem);
            return "nothing happens";
        }

        static string TapItem(Target t)
        {
            if (FireTap(t.Root)) return null;
            if (t.Kind == "header") return "nothing happens";
            switch (t.Owner)
            {
                case ListView lv:
                    var cell = (Cell)t.Element;
                    if (!cell.IsEnabled) return t.Number + " is disabled";
                    if (lv.IsGroupingEnabled) lv.NotifyRowTapped(t.Group, t.Index, cell);
                    else lv.NotifyRowTapped(t.Index, cell);
                    return null;
                case CarouselView cv:
                    cv.CurrentItem = t.Item;
                    return null;
                case SelectableItemsView sv:
                    switch (sv.SelectionMode)
                    {
                        case SelectionMode.Single: sv.SelectedItem = t.Item; return null;
                        case SelectionMode.Multiple:
                            if (!sv.SelectedItems.Remove(t.Item)) sv.SelectedItems.Add(t.Item);
                            return null;
                    }
                    break;
            }
            return "nothing happens";
        }

        static string TypeText(Target t, string text)
        {
            if (!(t.Element is InputView input)) return t.Number + " is not a text field";
            if (!input.IsEnabled) return t.Number + " is disabled";
            if (input.IsReadOnly) return t.Number + " is read-only";
            if (text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
            // The typed text replaces the whole field in one change. Typing on a device inserts at
            // the cursor and changes the text keystroke by keystroke.
            Enter(input, InputView.TextProperty, text);
            // The search is submitted straight after typing. On a device it runs only when the
            // user presses the keyboard's search key.
            if (input is SearchBar search) search.OnSearchButtonPressed();
            return null;
        }

        /// <summary>Pull to refresh: the list N is (or is in), or the RefreshView around N.</summary>
        static string Refresh(Target t)
        {
            for (Element x = t.Owner ?? t.Element; x != null; x = x.Parent)
            {
                if (x is ListView lv && lv.IsPullToRefreshEnabled && lv.IsEnabled)
                {
                    ((IListViewController)lv).SendRefreshing();
                    return null;
                }
                if (x is RefreshView rv && rv.IsEnabled)
                {
                    rv.IsRefreshing = true;
                    return null;
                }
            }
            return "nothing to pull to refresh at " + t.Number;
        }

        static string Pick(Target t, string value)
        {
            var e = t.Element as VisualElement;
            if (e != null && !e.IsEnabled) return t.Number + " is disabled";
            value = value.Trim();
            switch (e)
            {
                case Picker p:
                    int index = p.Items.IndexOf(p.Items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0)
                    {
                        var like = p.Items.Where(i => i.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                        if (like.Count != 1) return "pick one of: " + string.Join(" | ", p.Items);
                        index = p.Items.IndexOf(like[0]);
                    }
                    Enter(p, Picker.SelectedIndexProperty, index);
                    return null;
                case DatePicker d:
                    if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        && !DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                        return "pick " + t.Number + " yyyy-MM-dd";
                    if (date < d.MinimumDate || date > d.MaximumDate)
                        return "pick a date from " + d.MinimumDate.ToString("yyyy-MM-dd") + " to " + d.MaximumDate.ToString("yyyy-MM-dd");
                    Enter(d, DatePicker.DateProperty, date.Date);
                    return null;
                case TimePicker tp:
                    if (!TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var time)) return "pick " + t.Number + " HH:mm";
                    Enter(tp, TimePicker.TimeProperty, time);
                    return null;
                case Slider _:
                case Stepper _:
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return "pick " + t.Number + " NUMBER";
                    ((IElementController)e).SetValueFromRenderer(e is Slider ? Slider.ValueProperty : Stepper.ValueProperty, number);
                    return null;
            }
            return t.Number + " is not a picker";
        }
    }
}
