// Stands in for the phone and the Xamarin.Forms renderer: reads what a page would draw on the
// phone's screen (visible elements in order, list rows built from their templates) as text lines,
// numbering each element a person could touch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    /// <summary>An element on screen that commands can address, by its x:Name or its [Number].</summary>
    public sealed class ScreenItem
    {
        public int Number;
        public string Kind, Name;
        public Element Element;
        public override string ToString() => Kind + " " + (Name ?? "[" + Number + "]");
    }

    public sealed class Screen
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<ScreenItem> Items = new List<ScreenItem>();

        public ScreenItem Find(string name)
        {
            var key = name.Trim().TrimStart('[').TrimEnd(']');
            if (int.TryParse(key, out int number))
                return Items.FirstOrDefault(i => i.Number == number);
            return Items.FirstOrDefault(i => i.Name == key)
                ?? Items.FirstOrDefault(i => string.Equals(i.Name, key, StringComparison.OrdinalIgnoreCase));
        }
    }

    sealed class ScreenReader
    {
        // Views built for CollectionView rows, kept per list and item so that what was printed can be touched.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rowViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        readonly Screen screen = new Screen();
        readonly Dictionary<Element, string> names = new Dictionary<Element, string>();
        readonly HashSet<Element> consumed = new HashSet<Element>();
        List<string> lines;
        List<string> rowParts; // while reading a list row, what it shows goes here
        string indent = "  ";

        ScreenReader() => lines = screen.Lines;

        /// <summary>Reads a page as the phone shows it, with the title bar of its NavigationPage.</summary>
        public static Screen Read(Page page)
        {
            var reader = new ScreenReader();
            reader.CollectNames(page);
            reader.ReadPage(page);
            return reader.screen;
        }

        void CollectNames(Page page)
        {
            // x:Name: the fields XamlC generates, then the page's name scope.
            for (var type = page.GetType(); type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.Name.Contains('<') && typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element e)
                        names.TryAdd(e, field.Name);
            if (NameScope.GetNameScope(page) is NameScope scope
                && typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(scope) is Dictionary<string, object> scoped)
                foreach (var pair in scoped)
                    if (pair.Value is Element e)
                        names.TryAdd(e, pair.Key);
        }

        void ReadPage(Page page)
        {
            bool bar = page.Parent is NavigationPage nav && NavigationPage.GetHasNavigationBar(page);
            if (bar)
            {
                bool back = ((NavigationPage)page.Parent).StackDepth > 1 && NavigationPage.GetHasBackButton(page);
                // Only the title and back arrow are read; ToolbarItems, which Android shows in
                // this bar, are left out.
                Line("titlebar: " + (back ? "<- " : "") + page.Title);
                Walk(NavigationPage.GetTitleView(page));
            }
            if (bar)
                Line("----");
            // Only ContentPage and NavigationPage are read; any other page, such as a TabbedPage,
            // gives only its type name, where Android draws its tabs and current page.
            if (page is ContentPage content)
                Walk(content.Content);
            else if (page is NavigationPage nested && nested.CurrentPage != null)
                ReadPage(nested.CurrentPage);
            else
                Line("page: " + page.GetType().Name);
        }

        string NameOf(Element e) => e != null && names.TryGetValue(e, out var n) ? n : null;

        static string Fmt(string kind, string name, string value) => kind + (name != null ? " " + name : "") + (value != null ? ": " + value : "");

        static string OneLine(string text) => Regex.Replace(text.Trim(), @"\s*\n\s*", " ");

        void Line(string text)
        {
            var parts = (text ?? "").Replace("\r\n", "\n").Split('\n');
            lines.Add(indent + parts[0]);
            lines.AddRange(parts.Skip(1).Select(p => indent + "    " + p));
        }

        /// <summary>Something to look at: a line of its own, or part of the list row being read.</summary>
        void Show(string kind, Element e, string value)
        {
            if (rowParts == null)
                Line(Fmt(kind, NameOf(e), value));
            else if (!string.IsNullOrWhiteSpace(value))
                rowParts.Add(kind == "image" ? "[" + value + "]" : OneLine(value));
        }

        /// <summary>Something to touch: numbered, with its name.</summary>
        void Item(string kind, Element e, string value)
        {
            var item = new ScreenItem { Number = screen.Items.Count + 1, Kind = kind, Name = NameOf(e), Element = e };
            screen.Items.Add(item);
            Line("[" + item.Number + "] " + Fmt(kind, item.Name, value));
        }

        static bool IsTappable(Element e) => e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer);

        static bool IsTouchable(Element e)
            => e is IButtonController || e is InputView || e is Switch || e is Picker || e is DatePicker
               || e is ListView || e is ItemsView || IsTappable(e);

        /// <summary>
        /// Only IsVisible counts here; a view with Opacity 0, which Android draws as nothing, is
        /// still read.
        /// </summary>
        static bool Visible(Element e) => e != null && (!(e is VisualElement v) || v.IsVisible);

        static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ScrollView scroll: return new Element[] { scroll.Content };
                case ContentView content: return new Element[] { content.Content };
                case Grid grid: return grid.Children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
                case Layout layout: return ((IElementController)layout).LogicalChildren;
                default: return Enumerable.Empty<Element>();
            }
        }

        static bool HasTouchableInside(Element e) => Children(e).Any(c => Visible(c) && (IsTouchable(c) || HasTouchableInside(c)));

        /// <summary>The texts and image files of a view and what it holds.</summary>
        static void Summary(Element e, List<string> parts)
        {
            if (!Visible(e))
                return;
            if (e is Label label && !string.IsNullOrWhiteSpace(LabelText(label)))
                parts.Add("\"" + OneLine(LabelText(label)) + "\"");
            else if (e is Image image)
                parts.Add(SourceText(image.Source));
            else
                foreach (var child in Children(e))
                    Summary(child, parts);
        }

        void Walk(Element e)
        {
            if (!Visible(e) || consumed.Contains(e))
                return;
            if (IsTappable(e) && !(e is IButtonController))
            {
                var view = (View)e;
                string disabled = view.IsEnabled ? "" : " (disabled)";
                var parts = new List<string>();
                if (HasTouchableInside(view))
                    Item("tap", view, view.GetType().Name + disabled); // and what it holds, below
                else if (view is BoxView && view.Parent is Grid grid)
                {
                    // A tile: a tappable box under the icon and text laid in the same grid cell.
                    foreach (var sibling in grid.Children.Where(s => s != view && Visible(s) && !IsTappable(s) && !HasTouchableInside(s)
                                 && Grid.GetRow(s) == Grid.GetRow(view) && Grid.GetColumn(s) == Grid.GetColumn(view)))
                    {
                        Summary(sibling, parts);
                        consumed.Add(sibling);
                    }
                    Item("tile", view, string.Join(" ", parts) + disabled);
                    return;
                }
                else
                {
                    Summary(view, parts);
                    Item(view is Image ? "image" : "tap", view, string.Join(" ", parts) + " (tap)" + disabled);
                    return;
                }
            }
            switch (e)
            {
                case Label label:
                    if (LabelText(label).Length > 0)
                        Show("label", label, LabelText(label));
                    break;
                case InputView input: // Entry, Editor
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    // An Entry with IsPassword shows its text in clear here, unlike Android, which
                    // masks it.
                    Item(input.GetType().Name.ToLowerInvariant(), input, (string.IsNullOrEmpty(input.Text) ? "(" + placeholder + ")" : "\"" + input.Text + "\"")
                        + States(input));
                    break;
                case Button button:
                    Item("button", button, (button.Text ?? SourceText(button.ImageSource)) + States(button));
                    break;
                case Switch toggle:
                    Item("switch", toggle, (toggle.IsToggled ? "on" : "off") + States(toggle));
                    break;
                case Picker picker:
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count
                        ? "\"" + picker.Items[picker.SelectedIndex] + "\"" : "(" + (picker.Title ?? "none") + ")";
                    Item("picker", picker, selected + " items: " + string.Join(", ", picker.Items.Select((text, i) => (i + 1) + "=" + text)) + States(picker));
                    break;
                case DatePicker date:
                    // Always day/month/year here, ignoring the picker's Format, which Android uses
                    // (short date by default).
                    Item("date", date, date.Date.ToString("dd/MM/yyyy") + States(date));
                    break;
                case Image image:
                    Show("image", image, SourceText(image.Source));
                    break;
                case WebView web:
                    // Only HtmlWebViewSource text is read; a UrlWebViewSource shows nothing here,
                    // where Android loads the page.
                    string html = web.Source is HtmlWebViewSource h ? HtmlToText(h.Html) : "";
                    if (rowParts != null)
                        Show("web", web, html);
                    else
                    {
                        Line(Fmt("webview", NameOf(web), null));
                        foreach (var text in html.Split('\n'))
                            Line("    " + text);
                    }
                    break;
                case ActivityIndicator spinner:
                    if (spinner.IsRunning)
                        Show("activity", spinner, "running");
                    break;
                case ListView list:
                    ReadListView(list);
                    break;
                case ItemsView itemsView:
                    ReadItemsView(itemsView);
                    break;
                case BoxView _:
                    break;
                case ScrollView _:
                case ContentView _:
                case Layout _:
                    foreach (var child in Children(e).ToList())
                        Walk(child);
                    break;
                default:
                    Show("view", e, e.GetType().Name); // e.g. a video view
                    break;
            }
        }

        static string States(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

        void ReadListView(ListView list)
        {
            var cells = list.TemplatedItems;
            Item("list", list, cells.Count + " rows");
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                // Only ViewCell rows are read; a TextCell or other built-in cell gives no row line
                // here, where Android draws its texts.
                if (cell is ViewCell viewCell)
                    Row(i + 1, viewCell.View);
            }
        }

        void ReadItemsView(ItemsView view)
        {
            // EmptyView is not read, so an empty source gives only the row count, where Android
            // shows the EmptyView instead.
            var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Item("list", view, items.Count + " rows");
            var built = rowViews.GetOrCreateValue(view);
            foreach (var gone in built.Keys.Where(k => !items.Contains(k)).ToList())
            {
                view.RemoveLogicalChild(built[gone]);
                built.Remove(gone);
            }
            for (int i = 0; i < items.Count; i++)
            {
                // Every item gets a row view here, where Android builds views only for the rows
                // scrolled into sight.
                var row = RowView(view, items[i]);
                Row(i + 1, row, row == null ? items[i]?.ToString() : null);
            }
        }

        /// <summary>The view a CollectionView shows for an item: its ItemTemplate with the item as BindingContext.</summary>
        public static View RowView(ItemsView view, object item)
        {
            var built = rowViews.GetOrCreateValue(view);
            if (item != null && built.TryGetValue(item, out var existing))
                return existing;
            var template = view.ItemTemplate;
            var content = template?.CreateContent();
            var row = content as View;
            if (row == null)
                return null;
            row.BindingContext = item;
            view.AddLogicalChild(row);
            if (item != null)
                built[item] = row;
            return row;
        }

        /// <summary>A list row: what it shows on one line, then the elements in it one can touch.</summary>
        void Row(int number, View rowView, params string[] texts)
        {
            var parts = texts.ToList();
            var outer = lines;
            var touchables = new List<string>();
            if (rowView != null)
            {
                (lines, rowParts, indent) = (touchables, parts, indent + "      ");
                Walk(rowView);
                (lines, rowParts, indent) = (outer, null, indent.Substring(6));
            }
            Line("    " + number + ") " + string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p))));
            lines.AddRange(touchables);
        }

        public static string LabelText(Label label)
        {
            // Only Text is read; a Label set through FormattedText reads as empty here, where
            // Android draws its spans.
            return label.Text ?? "";
        }

        public static string SourceText(ImageSource source)
        {
            switch (source)
            {
                case null: return "(no image)";
                case FileImageSource file: return file.File;
                default: return "(" + source.GetType().Name + ")";
            }
        }

        public static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            var s = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<li[^>]*>", "\n- ", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<br\s*/?>|</?(p|div|h[1-6]|tr|ul|ol|table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, @"<[^>]+>", ""));
            return string.Join("\n", s.Split('\n').Select(l => Regex.Replace(l, @"[ \t\r\u00a0]+", " ").Trim()).Where(l => l.Length > 0));
        }
    }
}
