// Phone stand-in: reads the screen. The visible page (through modal, navigation and flyout pages), its title and toolbar
// items, each element shown on it with a number (labels, buttons, entries, switches, pickers, list rows), then the open
// popups, dialogs and permission requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Alrerel.Device
{
    // A list row: the cell at Index in the list's templated items.
    public sealed class Row
    {
        public Row(ListView list, int index)
        {
            List = list;
            Index = index;
        }

        public ListView List { get; }

        public int Index { get; }

        public Cell Cell => List.TemplatedItems[Index];
    }

    public sealed class ScreenItem
    {
        public int Number { get; set; }

        // A VisualElement, a ToolbarItem or a Row.
        public object Target { get; set; }

        // Under a popup, dialog or permission request: not reachable until it is closed.
        public bool Covered { get; set; }

        public string Text { get; set; }
    }

    public sealed class ScreenText
    {
        public string Text { get; set; }

        public List<ScreenItem> Items { get; set; }
    }

    public sealed class ScreenReader
    {
        public const double Width = 360;

        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<ScreenItem> _items = new List<ScreenItem>();
        private bool _covered;
        private bool _inRow;

        // Runs on the UI thread.
        public static ScreenText Read(Application app, bool running, IReadOnlyList<Dialog> dialogs, IReadOnlyList<string> permissionRequests)
        {
            var reader = new ScreenReader();
            if (!running)
            {
                reader.Line("(home screen: Alrerel is not running)");
            }
            else if (app?.MainPage == null)
            {
                reader.Line("(Alrerel is starting)");
            }
            else
            {
                reader.Show(app, dialogs.Where(d => d.Kind != DialogKind.Toast).ToList(), permissionRequests);
            }
            return new ScreenText { Text = reader._text.ToString(), Items = reader._items };
        }

        // Whether the element is on the screen: it and its parents are visible and not moved off the screen.
        public static bool OnScreen(VisualElement element)
        {
            var x = 0d;
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v)
                {
                    if (!v.IsVisible || v.Opacity <= 0)
                    {
                        return false;
                    }
                    x += v.TranslationX;
                }
            }
            return Math.Abs(x) < Width;
        }

        public static string Flat(string text)
        {
            return string.Join(" ", (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim())).Trim();
        }

        private void Show(Application app, IReadOnlyList<Dialog> dialogs, IReadOnlyList<string> permissionRequests)
        {
            var popups = PopupNavigation.Instance.PopupStack;
            var blocked = dialogs.Count > 0 || permissionRequests.Count > 0;
            _covered = popups.Count > 0 || blocked;
            ShowPage(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage, false);
            for (var i = 0; i < popups.Count; i++)
            {
                _covered = i < popups.Count - 1 || blocked;
                Line("-- popup --");
                Walk(popups[i], 0);
            }
            foreach (var dialog in dialogs)
            {
                Line("!! " + (dialog.Kind == DialogKind.Loading ? "Loading: " + dialog.Title : dialog.ToString()));
            }
            foreach (var permission in permissionRequests)
            {
                Line($"!! Allow Alrerel to access {permission}? [allow] [deny]");
            }
        }

        private void ShowPage(Page page, bool inFlyout)
        {
            switch (page)
            {
                case FlyoutPage flyout when flyout.IsPresented:
                    ShowPage(flyout.Flyout, false);
                    break;
                case FlyoutPage flyout:
                    ShowPage(flyout.Detail, true);
                    break;
                case NavigationPage navigation when navigation.CurrentPage != null:
                    var current = navigation.CurrentPage;
                    var button = navigation.Navigation.NavigationStack.Count > 1 ? "< " : inFlyout ? "≡ " : "";
                    Header(current, NavigationPage.GetHasNavigationBar(current) ? button : "", navigation.ToolbarItems);
                    Walk(current, 0);
                    break;
                default:
                    Header(page, "", new ToolbarItem[0]);
                    Walk(page, 0);
                    break;
            }
        }

        private void Header(Page page, string button, IEnumerable<ToolbarItem> more)
        {
            var title = Flat(page.Title);
            Line($"== {button}{(title.Length == 0 ? "" : title + " ")}[{page.GetType().Name}] ==");
            var tools = page.ToolbarItems.Concat(more).Where(t => t.IsEnabled).ToList();
            if (tools.Count > 0)
            {
                Line("toolbar: " + string.Join("  ", tools.Select(t => $"[{Add(t, Tool(t))}] {Tool(t)}")));
            }
        }

        private void Walk(Element element, double x)
        {
            if (element is ToolbarItem)
            {
                return;
            }
            if (element is VisualElement visual)
            {
                x += visual.TranslationX;
                if (!visual.IsVisible || visual.Opacity <= 0 || Math.Abs(x) >= Width)
                {
                    return;
                }
            }
            switch (element)
            {
                case Label label:
                    var words = Flat(label.FormattedText?.ToString() ?? label.Text);
                    if (!_inRow && words.Length > 0)
                    {
                        Item(label, words);
                    }
                    return;
                case Button button:
                    var text = Flat(button.Text);
                    if (text.Length == 0 && button.ImageSource != null)
                    {
                        text = Flat(button.ImageSource.ToString());
                    }
                    if (text.Length > 0)
                    {
                        Item(button, $"( {text} ){(button.IsEnabled ? "" : " disabled")}");
                    }
                    return;
                case InputView input:
                    Item(input, Field(input));
                    return;
                case Switch toggle:
                    Item(toggle, "switch " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case Picker picker:
                    var options = picker.Items.Count <= 10 ? string.Join(" | ", picker.Items) : $"{picker.Items.Count} options";
                    var chosen = picker.SelectedIndex >= 0 ? $"\"{picker.Items[picker.SelectedIndex]}\"" : $"({picker.Title})";
                    Item(picker, $"picker {chosen} of {options}");
                    return;
                case Slider slider:
                    Item(slider, string.Format(CultureInfo.InvariantCulture, "slider {0:0.##} ({1:0.##}-{2:0.##})", slider.Value, slider.Minimum, slider.Maximum));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line(Indent("(loading...)"));
                    }
                    return;
                case Image image:
                    if (HasTap(image))
                    {
                        Item(image, "image " + Flat(image.Source?.ToString()));
                    }
                    else if (_inRow && image.Source != null)
                    {
                        // A row's icon shows the row's state (e.g. a selected mark).
                        Line(Indent("image " + Flat(image.Source.ToString())));
                    }
                    return;
                case ListView list:
                    ShowList(list, x);
                    return;
            }
            var before = _items.Count;
            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(child, x);
            }
            if (element is View view && _items.Count == before && HasTap(view) && !(view.Parent is Cell))
            {
                Item(view, "(tap area)");
            }
        }

        private void ShowList(ListView list, double x)
        {
            if (list.Header is View header)
            {
                Walk(header, x);
            }
            var cells = list.TemplatedItems;
            if (cells.Count == 0)
            {
                Line("(empty list)");
            }
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var text = CellText(cell);
                if (cell.IsGroupHeader)
                {
                    Line($"-- {text} --");
                    continue;
                }
                Item(new Row(list, i), "* " + text);
                if (cell is ViewCell viewCell && viewCell.View != null)
                {
                    _inRow = true;
                    Walk(viewCell.View, x);
                    _inRow = false;
                }
            }
            if (list.Footer is View footer)
            {
                Walk(footer, x);
            }
            if (list.IsRefreshing)
            {
                Line("(refreshing...)");
            }
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return Flat(string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " - " + textCell.Detail);
                case ViewCell viewCell when viewCell.View != null:
                    var labels = new[] { viewCell.View }.Concat(viewCell.View.Descendants()).OfType<Label>()
                        .Where(OnScreen)
                        .Select(l => Flat(l.FormattedText?.ToString() ?? l.Text))
                        .Where(t => t.Length > 0);
                    return string.Join(" | ", labels);
                default:
                    return "";
            }
        }

        private static string Field(InputView input)
        {
            var kind = input is SearchBar ? "search" : input is Editor ? "editor" : "entry";
            var text = input.Text ?? "";
            var shown = text.Length == 0 ? $"({Flat(input.Placeholder)})"
                : input is Entry entry && entry.IsPassword ? "\"" + new string('*', text.Length) + "\""
                : "\"" + Flat(text) + "\"";
            return $"{kind} {shown}{(input.IsFocused ? " |" : "")}{(input.IsReadOnly || !input.IsEnabled ? " read-only" : "")}";
        }

        // A toolbar item as its text, else as its icon.
        private static string Tool(ToolbarItem item) => Flat(string.IsNullOrEmpty(item.Text) ? item.IconImageSource?.ToString() : item.Text);

        private static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private void Item(object target, string text)
        {
            Line(Indent($"[{Add(target, text)}] {text}"));
        }

        private int Add(object target, string text)
        {
            var number = _items.Count + 1;
            _items.Add(new ScreenItem { Number = number, Target = target, Covered = _covered, Text = text });
            return number;
        }

        private string Indent(string line) => _inRow ? "    " + line : line;

        private void Line(string line) => _text.Append(line).Append('\n');
    }
}
