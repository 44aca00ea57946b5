// Stands in for the phone's display: prints what a user would see, read generically from the visual
// tree (no per-page code). Every printed element gets a number that the commands use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using FFImageLoading.Forms;
using Microcharts.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Phone
{
    /// <summary>What a number on the screen stands for.</summary>
    public sealed class Target
    {
        public int Number;
        public string Kind;        // view, item, header, tab, toolbar
        public Element Element;    // the control, the cell or item view, the tab's page, the toolbar item
        public Element Owner;      // the list / collection / tabbed page
        public object Item;
        public int Group = -1, Index = -1;
        public View Root;          // an item's root view (its gestures)
        public Target InItem;      // the list item a view belongs to
    }

    public sealed class Rendered
    {
        public string Text;
        public List<Target> Targets;
    }

    sealed class ScreenPrinter
    {
        sealed class Line { public int Indent; public string Text; public Target Target; }

        // Item views made from CollectionView templates, kept while their items stay.
        // [0] items, [1] group headers and the header, footer and empty views, [2] group footers.
        static readonly ConditionalWeakTable<Element, Dictionary<object, View>[]> madeViews = new ConditionalWeakTable<Element, Dictionary<object, View>[]>();

        readonly List<Line> lines = new List<Line>();
        readonly HashSet<Element> popups = new HashSet<Element>();
        bool inPopup;

        public static Rendered Render(Phone phone) => new ScreenPrinter().Run(phone);

        Rendered Run(Phone phone)
        {
            foreach (var d in phone.Dialogs)
                Text(0, d.Describe());

            var app = Application.Current;
            if (app?.MainPage == null)
                Text(0, "(blank screen)");
            else
            {
                foreach (var popup in Phone.PopupPages().Reverse())
                {
                    Text(0, "--- popup " + popup.Title + " ---");
                    inPopup = true; Visit(popup, null, 0, null, false); inPopup = false;
                }
                var modals = app.NavigationProxy.ModalStack;
                var chain = Phone.Chain(Phone.Top(app)).ToList();
                Page leaf = chain.Last();

                FindPopups(leaf);
                foreach (var popup in popups)
                {
                    Text(0, "--- popup ---");
                    inPopup = true; Visit(popup, null, 0, null, false); inPopup = false;
                }

                string title = chain.AsEnumerable().Reverse().Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "";
                var flyout = chain.OfType<FlyoutPage>().LastOrDefault();
                if (flyout != null && flyout.IsPresented) title = "Menu: " + title;
                var marks = new List<string>();
                if (flyout != null) marks.Add(flyout.IsPresented ? "[menu open]" : "[menu]");
                if (modals.Count > 0 || chain.OfType<NavigationPage>().Any(n => n.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(n.CurrentPage)))
                    marks.Add("[back]");
                if (chain.Any(p => p.IsBusy)) marks.Add("(busy)");
                Text(0, ("=== " + title + " === " + string.Join(" ", marks)).TrimEnd());

                foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct())
                    Add(0, "[toolbar] " + item.Text + (item.IsEnabled ? "" : " (disabled)"), new Target { Kind = "toolbar", Element = item });
                foreach (var tabs in chain.OfType<TabbedPage>())
                    foreach (var tab in tabs.Children)
                        Add(0, "[tab] " + tab.Title + (tab == tabs.CurrentPage ? " *" : ""), new Target { Kind = "tab", Element = tab, Owner = tabs });
                // The page's navigation-bar view (NavigationPage.TitleView), shown above the page.
                if (NavigationPage.GetTitleView(leaf) is View titleView)
                    Visit(titleView, null, 0, null, false);

                Visit(leaf, null, 0, null, false);
            }

            var sb = new StringBuilder();
            var targets = new List<Target>();
            foreach (var line in lines)
            {
                sb.Append(' ', line.Indent * 3);
                if (line.Target != null)
                {
                    targets.Add(line.Target);
                    line.Target.Number = targets.Count;
                    sb.Append(targets.Count).Append(". ");
                }
                sb.AppendLine(line.Text);
            }
            return new Rendered { Text = sb.ToString(), Targets = targets };
        }

        Line Add(int indent, string text, Target target)
        {
            var line = new Line { Indent = indent, Text = text, Target = target };
            lines.Add(line);
            return line;
        }

        void Text(int indent, string text) => Add(indent, text, null);

        /// <summary>
        /// An element counts as shown when IsVisible is true and Opacity is above zero. Size,
        /// clipping, scroll position and overlap are not considered, though on a device any of them
        /// can keep an element from being seen.
        /// </summary>
        static bool Visible(Element e) => !(e is VisualElement v) || (v.IsVisible && v.Opacity > 0);

        static IEnumerable<Element> Children(Element e)
        {
            IEnumerable<Element> children = ((IElementController)e).LogicalChildren;
            // Grid children print in row-then-column order, with spans and overlap ignored. On a
            // device, a later child in the same cell is drawn over an earlier one.
            if (e is Grid)
                children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
            return children;
        }

        // A container shown over the page: its type or x:Name says popup (x:Name sets StyleId).
        static bool IsPopupView(Element e) =>
            e is Layout && (e.GetType().Name.IndexOf("Popup", StringComparison.OrdinalIgnoreCase) >= 0
                          || (e.StyleId ?? "").IndexOf("Popup", StringComparison.OrdinalIgnoreCase) >= 0);

        void FindPopups(Element e)
        {
            foreach (var c in Children(e).Where(Visible))
                if (IsPopupView(c)) popups.Add(c);
                else FindPopups(c);
        }

        static bool HasTap(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static bool IsControl(Element e) =>
            e is InputView || e is Button || e is ImageButton || e is Switch || e is CheckBox || e is RadioButton
            || e is Picker || e is DatePicker || e is TimePicker || e is Slider || e is Stepper
            || e is Map || e is ChartView;

        static bool HasControls(Element e) =>
            Children(e).Any(c => Visible(c) && (IsControl(c) || c is ListView || c is ItemsView || HasControls(c)));

        /// <summary>Visits an element. collect != null: inside a list item or a tap area, where
        /// plain texts join the item's line and controls get their own lines.</summary>
        void Visit(Element e, List<string> collect, int indent, Target inItem, bool tappable)
        {
            if (!Visible(e) || (!inPopup && popups.Contains(e))) return;

            if (IsControl(e))
            {
                Add(indent, Describe(e), new Target { Kind = "view", Element = e, InItem = inItem });
                return;
            }
            if (e is ListView lv) { VisitListView(lv, indent); return; }
            if (e is ItemsView iv) { VisitItemsView(iv, indent); return; }

            string leaf = LeafText(e);
            if (leaf != null)
            {
                // A text with its own tap inside an item gets its own line, as a tap area does.
                if (collect != null && !(HasTap(e) && e != inItem?.Root)) collect.Add(leaf);
                else Add(indent, leaf + (tappable || HasTap(e) ? " (tap)" : ""), new Target { Kind = "view", Element = e, InItem = inItem });
                return;
            }

            if (HasTap(e) && !HasControls(e) && !(e is Page))
            {
                // A tap area: one line with its texts.
                var line = Add(indent, null, new Target { Kind = "view", Element = e, InItem = inItem });
                var texts = new List<string>();
                foreach (var c in Children(e)) Visit(c, texts, indent + 1, inItem, true);
                line.Text = (texts.Count > 0 ? string.Join(" | ", texts) : "[" + Name(e) + "]") + " (tap)";
                return;
            }

            bool tap = tappable || HasTap(e);
            foreach (var c in Children(e)) Visit(c, collect, indent, inItem, tap);
        }

        /// <summary>An item's root view: its texts make the item's line (its own gestures are the item's).</summary>
        void Collect(View root, List<string> texts, int indent, Target item)
        {
            if (!Visible(root)) return;
            if (IsControl(root) || LeafText(root) != null || root is ListView || root is ItemsView)
                Visit(root, texts, indent, item, false);
            else
                foreach (var c in Children(root)) Visit(c, texts, indent, item, HasTap(root));
        }

        static string Name(Element e) =>
            !string.IsNullOrEmpty(e.AutomationId) ? e.AutomationId : !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : e.GetType().Name;

        /// <summary>
        /// Line breaks fold into single spaces, so a multi-line label prints on one line. A device
        /// shows the breaks.
        /// </summary>
        static string Clean(string s) => Regex.Replace(s ?? "", @"\s*\r?\n\s*", " ").Trim();

        static string Transform(string s, TextTransform t) =>
            t == TextTransform.Uppercase ? s.ToUpper() : t == TextTransform.Lowercase ? s.ToLower() : s;

        static string LabelText(Label l)
        {
            string s = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(sp => sp.Text)) : l.Text;
            // Tags are only stripped here, so entities such as &amp; stay as written. A real Label
            // with TextType.Html renders them as characters.
            if (l.TextType == TextType.Html) s = Regex.Replace(s ?? "", "<[^>]*>", "");
            // The whole text is returned. Truncation set by LineBreakMode or MaxLines, which a
            // device applies, is not applied here.
            return Clean(Transform(s, l.TextTransform));
        }

        static string Source(ImageSource src)
        {
            switch (src)
            {
                case null: return null;
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case FontImageSource g: return "glyph " + g.Glyph;
                default: return src.GetType().Name;
            }
        }

        static string LeafText(Element e)
        {
            switch (e)
            {
                case Label l:
                    string t = LabelText(l);
                    return t.Length > 0 ? t : null;
                case ActivityIndicator a:
                    return a.IsRunning ? "(loading...)" : null;
                case ProgressBar p:
                    // A device draws a bar here rather than a number. The percentage is rounded,
                    // so a Progress of 0.456 prints as "progress 46%".
                    return "progress " + Math.Round(p.Progress * 100) + "%";
                case Image i:
                    return ImageText(i.Source);
                case CachedImage ci:
                    return ImageText(ci.Source);
            }
            return null;
        }

        static string ImageText(ImageSource src) => Source(src) is string s ? "[image " + s + "]" : null;

        static string Describe(Element e)
        {
            string off = e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Entry en:
                    return "Entry (" + en.Placeholder + ") = \"" + (en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text) + "\"" + (en.IsReadOnly ? " (read-only)" : "") + off;
                case Editor ed:
                    return "Editor (" + ed.Placeholder + ") = \"" + ed.Text + "\"" + (ed.IsReadOnly ? " (read-only)" : "") + off;
                case SearchBar sb:
                    return "Search (" + sb.Placeholder + ") = \"" + sb.Text + "\"" + off;
                case InputView iv:
                    return iv.GetType().Name + " = \"" + iv.Text + "\"" + off;
                case Button b:
                    string bt = Clean(Transform(b.Text, b.TextTransform));
                    return "[" + (bt.Length > 0 ? bt : Source(b.ImageSource) ?? Name(b)) + "]" + off;
                case ImageButton ib:
                    return "[image button " + (Source(ib.Source) ?? Name(ib)) + "]" + off;
                case Switch s:
                    return "Switch " + (s.IsToggled ? "on" : "off") + off;
                case CheckBox c:
                    return (c.IsChecked ? "[x]" : "[ ]") + " check box" + off;
                case RadioButton r:
                    return (r.IsChecked ? "(o) " : "( ) ") + (r.Content is View ? Name(r) : Clean(r.Content?.ToString())) + off;
                case Picker p:
                    // Until the picker is opened, a device shows only the selected item, or the
                    // Title when none is selected. This stub also prints the full item list.
                    return "Picker (" + p.Title + ") = \"" + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "") + "\" {" + string.Join(" | ", p.Items) + "}" + off;
                case DatePicker d:
                    // The date always prints as yyyy-MM-dd and ignores DatePicker.Format. A device
                    // uses that format for display; its default "d" gives the culture's short
                    // date.
                    return "Date = " + d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + off;
                case TimePicker t:
                    // TimePicker.Format (default "t") is ignored as well. The TimeSpan's hours and
                    // minutes print as 00 to 23 and 00 to 59.
                    return "Time = " + t.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + off;
                case Slider sl:
                    // A device draws a Slider as a track and thumb with no number. This stub
                    // prints the value and its range instead.
                    return "Slider = " + sl.Value.ToString(CultureInfo.InvariantCulture) + " (" + sl.Minimum + ".." + sl.Maximum + ")" + off;
                case Stepper st:
                    return "Stepper = " + st.Value.ToString(CultureInfo.InvariantCulture) + off;
                case Map map:
                    var pins = map.Pins.Select(pin => "\"" + pin.Label + "\"" + (string.IsNullOrEmpty(pin.Address) ? "" : " " + pin.Address)
                        + " (" + pin.Position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + pin.Position.Longitude.ToString(CultureInfo.InvariantCulture) + ")").ToList();
                    return "Map: " + (pins.Count > 0 ? string.Join("; ", pins) : "no pins") + off;
            }
            var chart = ((ChartView)e).Chart;
            var entries = chart?.Entries?.Select(x => x.Value.ToString(CultureInfo.InvariantCulture)).ToList();
            return "Chart: " + (entries == null || entries.Count == 0 ? "no entries" : string.Join("; ", entries) + " of " + chart.MaxValue.ToString(CultureInfo.InvariantCulture));
        }

        // ListView: its cells come from Forms' own templated items, as a renderer's do.
        void VisitListView(ListView lv, int indent)
        {
            // Every cell of the list is printed, including rows a device would have scrolled out
            // of view. A real ListView only creates and shows the rows that fit on screen.
            var list = Add(indent, "List:", new Target { Kind = "view", Element = lv });
            if (lv.IsRefreshing) list.Text += " (refreshing)";
            var controller = (IListViewController)lv;
            VisitHeader(controller.HeaderElement, lv.Header, indent + 1);
            int count = 0;
            var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = cells.GetGroup(g);
                    var header = group.HeaderContent;
                    var ht = new Target { Kind = "header", Element = header, Owner = lv, Item = group.BindingContext, Group = g, Root = (header as ViewCell)?.View };
                    var hl = Add(indent + 1, null, ht);
                    hl.Text = "== " + CellText(header, indent + 2, ht) + " ==";
                    for (int i = 0; i < group.Count; i++, count++)
                        VisitCell(lv, CellAt(lv, group, i), g, i, indent + 2);
                }
            }
            else
                for (int i = 0; i < cells.Count; i++, count++)
                    VisitCell(lv, CellAt(lv, cells, i), -1, i, indent + 1);
            if (count == 0) list.Text += " (empty)";
            VisitHeader(controller.FooterElement, lv.Footer, indent + 1);
        }

        // With RecycleElement, Forms makes a new cell at each look; a device keeps a shown row's cell,
        // so the cell is kept per item (else a number on the screen never finds its view again).
        static readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> keptCells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();

        static Cell CellAt(ListView lv, ITemplatedItemsList<Cell> cells, int i)
        {
            if (lv.CachingStrategy != ListViewCachingStrategy.RecycleElement) return cells[i];
            var kept = keptCells.GetValue(lv, _ => new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance));
            object item = cells.ListProxy[i];
            if (item == null) return cells[i];
            if (!kept.TryGetValue(item, out var cell)) kept[item] = cell = cells[i];
            return cell;
        }

        void VisitHeader(Element element, object value, int indent)
        {
            if (element != null) Visit(element, null, indent, null, false);
            else if (value is string s && s.Length > 0) Text(indent, s);
        }

        void VisitCell(ListView lv, Cell cell, int group, int index, int indent)
        {
            if (cell is ViewCell vc && vc.View != null && !Visible(vc.View)) return;
            var target = new Target { Kind = "item", Element = cell, Owner = lv, Item = cell.BindingContext, Group = group, Index = index, Root = (cell as ViewCell)?.View };
            var line = Add(indent, null, target);
            string text = CellText(cell, indent + 1, target);
            if (!cell.IsEnabled) text += " (disabled)";
            if (lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext)) text += " (selected)";
            line.Text = text;
        }

        string CellText(Cell cell, int indent, Target target)
        {
            var texts = new List<string>();
            switch (cell)
            {
                case null: break;
                case ViewCell vc:
                    if (vc.View != null) Collect(vc.View, texts, indent, target);
                    break;
                case TextCell tc:
                    texts.Add(tc.Text); texts.Add(tc.Detail);
                    if (tc is ImageCell ic) texts.Add(Source(ic.ImageSource));
                    break;
                case SwitchCell sc:
                    texts.Add(sc.Text); texts.Add(sc.On ? "on" : "off");
                    break;
                case EntryCell ec:
                    texts.Add(ec.Label + ": " + ec.Text);
                    break;
            }
            return string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)).Select(Clean));
        }

        // CollectionView / CarouselView: item views made from the templates, bound to the items.
        void VisitItemsView(ItemsView iv, int indent)
        {
            // Every item is printed in this stub. A real CollectionView creates only the items in
            // its viewport, and a CarouselView shows one item at a time (plus any peek area).
            var list = Add(indent, iv is CarouselView ? "Carousel:" : "Collection:", new Target { Kind = "view", Element = iv });
            var made = madeViews.GetValue(iv, _ => new[] { Made(), Made(), Made() });
            var keep = new[] { Made(), Made(), Made() };
            var structured = iv as StructuredItemsView;
            if (structured != null) VisitMade(iv, structured.Header, structured.HeaderTemplate, made[1], keep[1], indent + 1);

            int count = 0;
            var source = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (iv is GroupableItemsView gv && gv.IsGrouped)
            {
                for (int g = 0; g < source.Count; g++)
                {
                    object group = source[g];
                    var ht = new Target { Kind = "header", Owner = iv, Item = group, Group = g };
                    var hl = Add(indent + 1, null, ht);
                    hl.Text = "== " + ItemText(iv, group, gv.GroupHeaderTemplate, made[1], keep[1], indent + 2, ht) + " ==";
                    var items = (group as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                    for (int i = 0; i < items.Count; i++, count++)
                        VisitItem(iv, items[i], g, i, made[0], keep[0], indent + 2);
                    if (gv.GroupFooterTemplate != null)
                        Text(indent + 1, ItemText(iv, group, gv.GroupFooterTemplate, made[2], keep[2], indent + 2, null));
                }
            }
            else
                for (int i = 0; i < source.Count; i++, count++)
                    VisitItem(iv, source[i], -1, i, made[0], keep[0], indent + 1);

            if (count == 0)
            {
                list.Text += " (empty)";
                VisitMade(iv, iv.EmptyView, iv.EmptyViewTemplate, made[1], keep[1], indent + 1);
            }
            if (structured != null) VisitMade(iv, structured.Footer, structured.FooterTemplate, made[1], keep[1], indent + 1);

            for (int k = 0; k < 3; k++)
            {
                made[k].Clear();
                foreach (var kv in keep[k]) made[k][kv.Key] = kv.Value;
            }
        }

        static Dictionary<object, View> Made() => new Dictionary<object, View>(ReferenceEqualityComparer.Instance);

        void VisitMade(ItemsView iv, object value, DataTemplate template, Dictionary<object, View> made, Dictionary<object, View> keep, int indent)
        {
            if (value == null && template == null) return;
            if (value is View v)
            {
                if (v.Parent == null) v.Parent = iv;
                Visit(v, null, indent, null, false);
            }
            else if (template != null)
            {
                var view = Make(iv, value, template, made, keep);
                if (view != null) Visit(view, null, indent, null, false);
            }
            else Text(indent, Clean(value.ToString()));
        }

        static View Make(ItemsView iv, object item, DataTemplate template, Dictionary<object, View> made, Dictionary<object, View> keep)
        {
            object key = item ?? template;
            if (!made.TryGetValue(key, out var view))
            {
                view = template.CreateContent(item, iv) as View;
                if (view == null) return null;
                view.BindingContext = item;
                view.Parent = iv;
            }
            keep[key] = view;
            return view;
        }

        void VisitItem(ItemsView iv, object item, int group, int index, Dictionary<object, View> made, Dictionary<object, View> keep, int indent)
        {
            var target = new Target { Kind = "item", Owner = iv, Item = item, Group = group, Index = index };
            var line = Add(indent, null, target);
            string text = ItemText(iv, item, iv.ItemTemplate, made, keep, indent + 1, target);
            if (iv is SelectableItemsView sv && (Equals(sv.SelectedItem, item) && item != null || sv.SelectedItems.Contains(item)))
                text += " (selected)";
            if (iv is CarouselView cv && Equals(cv.CurrentItem, item)) text += " (current)";
            line.Text = text;
        }

        string ItemText(ItemsView iv, object item, DataTemplate template, Dictionary<object, View> made, Dictionary<object, View> keep, int indent, Target target)
        {
            if (template == null) return Clean(item?.ToString());
            var view = Make(iv, item, template, made, keep);
            if (target != null) { target.Element = view; target.Root = view; }
            var texts = new List<string>();
            if (view != null) Collect(view, texts, indent, target);
            return string.Join(" | ", texts.Where(t => t.Length > 0));
        }
    }
}
