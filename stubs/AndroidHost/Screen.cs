// Stands in for the phone's display and touch screen: draws the Forms pages, the top popup, dialogs, toasts and notifications as numbered text lines, and keeps for each number what a touch on it does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using PluginStandIns;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>
    /// What a numbered line takes: tap, type text, toggle, set a value, pick an item. Each runs on
    /// the main thread; null where the line doesn't take it.
    /// </summary>
    internal sealed class Target
    {
        public Action Tap;
        public Action<string> Type;
        public Action Toggle;
        public Action<string> Set;
        public Action<string> Pick;
        public Action Pull;
    }

    /// <summary>
    /// One look at the screen. Build on the main thread only.
    /// </summary>
    internal sealed class Screen
    {
        private const int MaxLineLength = 160;
        private static Type _iconNames;
        private readonly List<string> _lines = new List<string>();
        private readonly List<string> _shape = new List<string>();
        private string _indent = string.Empty;
        private Action _enclosingTap;
        private Action _pull;

        public Dictionary<int, Target> Targets { get; } = new Dictionary<int, Target>();

        public string Text => string.Join(Environment.NewLine, _lines);

        /// <summary>
        /// The screen without the texts and values of its numbered lines: it changes with the
        /// page, popup, dialogs, toast and which elements are shown.
        /// </summary>
        public string Shape => string.Join(Environment.NewLine, _lines.Select((line, i) => _shape[i] ?? line));

        public static Screen Build(NotificationManager notifications)
        {
            var screen = new Screen();
            var page = Application.Current?.MainPage;
            if (page == null)
                screen.Header("(nothing on screen yet)");
            else
                screen.Page(page);

            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
                screen.Page(popup);

            foreach (var dialog in HostDialogs.Pending)
            {
                var buttons = dialog.CancelText == null ? $"[{dialog.OkText}]" : $"[{dialog.OkText}] [{dialog.CancelText}]";
                var input = dialog.Kind == DialogKind.Prompt ? " (answer ok TEXT / answer cancel)" : " (answer ok / answer cancel)";
                screen.Header(Cut($"-- {dialog.Kind.ToString().ToLowerInvariant()} #{dialog.Id}: {dialog.Title} {dialog.Message} {buttons}{input} --"));
            }
            if (HostDialogs.LoadingTitle != null)
                screen.Header($"-- loading: {HostDialogs.LoadingTitle} --");
            if (HostDialogs.LastToast != null)
                screen.Header(Cut($"   toast: {HostDialogs.LastToast}"));

            foreach (var posted in notifications?.GetActiveNotifications() ?? Array.Empty<Android.Service.Notification.StatusBarNotification>())
            {
                var content = posted.Notification.ContentIntent;
                screen.Line("notice", $"{posted.Notification.ContentTitle} — {posted.Notification.ContentText}").Tap = content == null ? null : content.Send;
            }
            return screen;
        }

        private void Page(Page page)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    Line("menu", masterDetail.IsPresented ? "≡ (open)" : "≡").Tap = () => masterDetail.IsPresented = !masterDetail.IsPresented;
                    ToolbarItems(page);
                    if (masterDetail.IsPresented && masterDetail.Master != null)
                    {
                        Header("-- menu --");
                        Page(masterDetail.Master);
                        Header("-- under the menu --");
                    }
                    if (masterDetail.Detail != null)
                        Page(masterDetail.Detail);
                    break;
                case NavigationPage navigation:
                    ToolbarItems(page);
                    if (navigation.CurrentPage != null)
                        Page(navigation.CurrentPage);
                    break;
                default:
                    var title = string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ";
                    var back = page.Parent is NavigationPage parent && parent.Navigation.NavigationStack.Count > 1 ? "← " : "";
                    Header($"== {(page is PopupPage ? "popup " : "")}{back}{title}({page.GetType().Name}){(page.IsBusy ? " busy" : "")} ==");
                    ToolbarItems(page);
                    if (page is ContentPage content)
                        Walk(content.Content);
                    break;
            }
        }

        private void ToolbarItems(Page page)
        {
            foreach (var item in page.ToolbarItems)
            {
                var text = !string.IsNullOrEmpty(item.Text) ? item.Text : Describe(item.IconImageSource);
                if (string.IsNullOrEmpty(text))
                    continue;
                MenuItemLine("toolbar", item, text);
            }
        }

        private void MenuItemLine(string kind, MenuItem item, string text)
        {
            Line(kind, text + Disabled(((IMenuItemController)item).IsEnabled)).Tap = ((IMenuItemController)item).Activate;
        }

        private void Walk(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;

            var view = element as View;
            var tapGesture = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            Action tap = tapGesture == null ? null : () => tapGesture.SendTapped(view);
            var enabled = Disabled(!(element is VisualElement v) || v.IsEnabled);

            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text) || tap != null)
                        Line("label", Glyphs(text) + Tappable(tap)).Tap = tap ?? _enclosingTap;
                    return;
                case Button button:
                    Line("button", $"[{Name(button.Text, button.ImageSource, button)}]{enabled}").Tap = ((IButtonController)button).SendClicked;
                    return;
                case ImageButton imageButton:
                    Line("button", $"[{Name(null, imageButton.Source, imageButton)}]{enabled}").Tap = ((IButtonController)imageButton).SendClicked;
                    return;
                case Entry input:
                    var shown = string.IsNullOrEmpty(input.Text) ? $"({input.Placeholder})"
                        : input.IsPassword ? $"\"{new string('*', input.Text.Length)}\"" : $"\"{input.Text}\"";
                    var inputTarget = Line("entry", shown + enabled + (input.IsReadOnly ? " (read-only)" : ""));
                    // Typing here sets Text even on a read-only or disabled entry. On a phone the
                    // keyboard cannot change such an entry.
                    inputTarget.Type = typed => input.Text = typed;
                    return;
                case Switch toggle:
                    var switchTarget = Line("switch", (toggle.IsToggled ? "on" : "off") + enabled);
                    // The switch flips even when it is disabled. On a phone a disabled switch
                    // ignores touches, and slider and picker lines here likewise take values and
                    // picks while disabled.
                    switchTarget.Toggle = switchTarget.Tap = () => toggle.IsToggled = !toggle.IsToggled;
                    return;
                case Slider slider:
                    Line("slider", $"{slider.Value:0.##} (min {slider.Minimum:0.##}, max {slider.Maximum:0.##}){enabled}").Set = value => slider.Value = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                    return;
                case Picker picker:
                    var items = string.Join(" | ", picker.Items.Select((item, i) => $"{i + 1}:{item}"));
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : $"({picker.Title})";
                    Line("picker", $"{selected}{enabled}  items {items}").Pick = choice => picker.SelectedIndex = PickIndex(picker.Items, choice);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Line("busy", "…");
                    return;
                case ProgressBar progress:
                    Line("progress", $"{progress.Progress:0%}");
                    return;
                case Image image:
                    // Icons (font glyphs) are shown like text; other pictures only where they take a tap.
                    if (tap != null || image.Source is FontImageSource)
                        Line(tap != null ? "image" : "icon", Describe(image.Source) + Tappable(tap)).Tap = tap ?? _enclosingTap;
                    return;
                case BoxView box when box.Color != Color.Default && box.Color.A > 0:
                    Line("colour", box.Color.ToHex()).Tap = tap ?? _enclosingTap;
                    return;
                case ListView list:
                    ListRows(list);
                    return;
                case TableView table:
                    TableRows(table);
                    return;
                case ItemsView itemsView:
                    ItemsRows(itemsView);
                    return;
            }

            var enclosingTap = _enclosingTap;
            if (tap != null)
                Line("area", "[tap]").Tap = _enclosingTap = tap;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child);
            _enclosingTap = enclosingTap;
        }

        /// <summary>
        /// Rows as the platform's list adapter makes them: the list's own cells (TemplatedItems,
        /// built from ItemTemplate or a DataTemplateSelector with the item as BindingContext).
        /// </summary>
        private void ListRows(ListView list)
        {
            // A pull-to-refresh list takes "refresh N" on any of its lines, as a swipe down on it.
            var (pull, pullable) = (_pull, list.IsPullToRefreshEnabled && list.RefreshAllowed);
            if (pullable)
                _pull = ((IListViewController)list).SendRefreshing;
            Walk(list.HeaderElement);
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (rows.Count == 0 && pullable)
                Line("list", "(empty)");
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    Cell(group.HeaderContent, "group", null, false);
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (groupIndex, inGroupIndex, cell) = (g, i, group[i]);
                        Cell(cell, "row", () => list.NotifyRowTapped(groupIndex, inGroupIndex, cell), Equals(list.SelectedItem, cell.BindingContext));
                    }
                }
            }
            else
            {
                for (var i = 0; i < rows.Count; i++)
                {
                    var (index, cell) = (i, rows[i]);
                    Cell(cell, "row", () => list.NotifyRowTapped(index, cell), list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext));
                }
            }
            if (list.IsRefreshing)
                Line("busy", "refreshing…");
            Walk(list.FooterElement);
            _pull = pull;
        }

        private void TableRows(TableView table)
        {
            var model = ((ITableViewController)table).Model;
            var sectionIndex = 0;
            foreach (var section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                    Header($"     {_indent}-- {section.Title} --");
                var (s, row) = (sectionIndex++, 0);
                foreach (var cell in section)
                {
                    var r = row++;
                    Cell(cell, "row", () => model.RowSelected(s, r), false);
                }
            }
        }

        /// <summary>
        /// CollectionView and friends: one view per item from ItemTemplate (or its selector), kept
        /// per list so bindings stay alive between looks.
        /// </summary>
        private void ItemsRows(ItemsView items)
        {
            if (!(items.ItemsSource is IEnumerable source))
                return;
            var made = MadeItems.GetOrCreateValue(items);
            foreach (var item in source)
            {
                if (!made.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    var content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
                    view = content is ViewCell cell ? cell.View : (View)content;
                    view.BindingContext = item;
                    view.Parent = items;
                    made[item] = view;
                }
                var selectable = items as SelectableItemsView;
                var target = Line("row", selectable != null && Equals(selectable.SelectedItem, item) ? "(selected)" : "");
                if (selectable != null && selectable.SelectionMode != SelectionMode.None)
                    target.Tap = () => selectable.SelectedItem = item;
                Indented(() => Walk(view), target.Tap);
            }
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>> MadeItems =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private void Cell(Cell cell, string kind, Action tap, bool selected)
        {
            if (cell == null)
                return;
            var state = (selected ? " (selected)" : "") + Disabled(cell.IsEnabled);
            switch (cell)
            {
                case TextCell text:
                    Line(kind, Glyphs(text.Text) + (string.IsNullOrEmpty(text.Detail) ? "" : " — " + text.Detail) + state).Tap = tap;
                    break;
                case ViewCell viewCell:
                    Line(kind, state.TrimStart()).Tap = tap;
                    Indented(() => Walk(viewCell.View), tap);
                    break;
                default:
                    Line(kind, cell.GetType().Name + state).Tap = tap;
                    break;
            }
            if (cell.HasContextActions)
                Indented(() =>
                {
                    foreach (var action in cell.ContextActions)
                        MenuItemLine("action", action, action.Text);
                });
        }

        /// <summary>
        /// Walks a row's content one step in; a touch on a line there that has no action of its
        /// own lands on the row (enclosingTap), as on a phone.
        /// </summary>
        private void Indented(Action walk, Action enclosingTap = null)
        {
            var (indent, tap) = (_indent, _enclosingTap);
            _indent += "  ";
            _enclosingTap = enclosingTap ?? tap;
            walk();
            (_indent, _enclosingTap) = (indent, tap);
        }

        private void Header(string text)
        {
            _lines.Add(text);
            _shape.Add(null);
        }

        private Target Line(string kind, string text)
        {
            var target = new Target { Tap = _enclosingTap, Pull = _pull };
            var number = Targets.Count + 1;
            Targets[number] = target;
            _lines.Add(Cut($"{number,3}  {_indent}{kind,-8} {text}".TrimEnd()));
            _shape.Add($"{number} {_indent}{kind}");
            return target;
        }

        private static string Disabled(bool enabled)
        {
            return enabled ? "" : " (disabled)";
        }

        private static string Tappable(Action tap)
        {
            return tap == null ? "" : " [tap]";
        }

        private static string Name(string text, ImageSource image, Element element)
        {
            if (!string.IsNullOrWhiteSpace(text))
                return Glyphs(text.Trim());
            return Describe(image) ?? element.AutomationId ?? "(no text)";
        }

        private static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FontImageSource font: return Glyphs(font.Glyph);
                case FileImageSource file: return file.File;
                case null: return null;
                default: return "image";
            }
        }

        /// <summary>
        /// Icon-font glyphs (Unicode private use area) shown by the app's icon name, else as U+code.
        /// </summary>
        private static string Glyphs(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.Any(c => c >= '\uE000' && c <= '\uF8FF'))
                return text;
            _iconNames ??= Application.Current?.GetType().Assembly.GetTypes().FirstOrDefault(t => t.IsEnum && t.Name == "IconChar") ?? typeof(void);
            return string.Concat(text.Select(c => c < '\uE000' || c > '\uF8FF' ? c.ToString()
                : "<" + (_iconNames.IsEnum && Enum.IsDefined(_iconNames, Enum.ToObject(_iconNames, (int)c)) ? Enum.GetName(_iconNames, Enum.ToObject(_iconNames, (int)c)) : $"U+{(int)c:X4}") + ">"));
        }

        private static int PickIndex(IList<string> items, string choice)
        {
            if (int.TryParse(choice, out var number) && number >= 1 && number <= items.Count)
                return number - 1;
            var index = items.IndexOf(items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase)));
            if (index < 0)
                throw new ArgumentException($"no item \"{choice}\" (items: {string.Join(", ", items)})");
            return index;
        }

        private static string Cut(string line)
        {
            line = line.Replace("\r", "").Replace("\n", " ⏎ ");
            return line.Length > MaxLineLength ? line.Substring(0, MaxLineLength - 1) + "…" : line;
        }
    }
}
