// Phone stand-in: reads the screen. The visible page (through modal, navigation and flyout pages), its title and toolbar
// items, each element shown on it with a number (labels, buttons, entries, switches, pickers, pictures, list rows), then the open
// popups, dialogs and permission requests. What the renderers painted on the native views shows in braces after an item:
// its own look, or that of the shape or box it lies in or next to ({rounded #EEEEEE, border #808080}, {● #2ECC71}, the
// entry's clear icon ✕ or tinted line, a switch's thumb colour). The navigation bar's button (< or ≡) is item 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Acr.UserDialogs;
using Android.Graphics;
using Android.Graphics.Drawables;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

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

        // A VisualElement, a ToolbarItem, a Row or the NavigationPage whose bar's button it is.
        public object Target { get; set; }

        // Under a popup, dialog or permission request: not reachable until it is closed.
        public bool Covered { get; set; }

        public string Text { get; set; }
    }

    public sealed class ScreenText
    {
        public string Text { get; set; }

        public List<ScreenItem> Items { get; set; }

        // The lists and maps shown and not covered (they take pulls and long presses).
        public List<VisualElement> Shown { get; set; }
    }

    public sealed class ScreenReader
    {
        public const double Width = 360;

        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<ScreenItem> _items = new List<ScreenItem>();
        private readonly List<string> _looks = new List<string>();
        private readonly List<VisualElement> _shown = new List<VisualElement>();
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
            return new ScreenText { Text = reader._text.ToString(), Items = reader._items, Shown = reader._shown };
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
            // Only horizontal translation against the fixed 360 width is checked here; vertical
            // offsets, scrolling and clipping, which also hide views on a real screen, do not
            // count.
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
                    button = NavigationPage.GetHasNavigationBar(current) ? button : "";
                    if (button.Length > 0)
                    {
                        _items.Add(new ScreenItem { Number = 0, Target = navigation, Covered = _covered, Text = button.Trim() });
                    }
                    Header(current, button, navigation.ToolbarItems);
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
            Line($"== {(button.Length == 0 ? "" : "[0] " + button)}{(title.Length == 0 ? "" : title + " ")}[{page.GetType().Name}] ==");
            // An item with neither text nor icon shows nothing on the bar.
            var tools = page.ToolbarItems.Concat(more).Where(t => t.IsEnabled && (Flat(t.Text).Length > 0 || t.IconImageSource != null)).ToList();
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
            var look = "";
            if (element is VisualElement visual)
            {
                x += visual.TranslationX;
                if (!visual.IsVisible || visual.Opacity <= 0 || Math.Abs(x) >= Width)
                {
                    return;
                }
                look = Look(visual);
            }
            switch (element)
            {
                case Label label:
                    var words = Flat(label.FormattedText?.ToString() ?? label.Text);
                    if (!_inRow && words.Length > 0)
                    {
                        Item(label, words, look);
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
                        Item(button, $"( {text} ){(button.IsEnabled ? "" : " disabled")}", look);
                    }
                    return;
                case InputView input:
                    Item(input, Field(input), look);
                    return;
                case Switch toggle:
                    Item(toggle, "switch " + (toggle.IsToggled ? "on" : "off"), look);
                    return;
                case Picker picker:
                    var options = picker.Items.Count <= 10 ? string.Join(" | ", picker.Items) : $"{picker.Items.Count} options";
                    var chosen = picker.SelectedIndex >= 0 ? $"\"{picker.Items[picker.SelectedIndex]}\"" : $"({picker.Title})";
                    Item(picker, $"picker {chosen} of {options}", look);
                    return;
                case Slider slider:
                    Item(slider, string.Format(CultureInfo.InvariantCulture, "slider {0:0.##} ({1:0.##}-{2:0.##})", slider.Value, slider.Minimum, slider.Maximum), look);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line(Indent("(loading...)"));
                    }
                    return;
                case CarouselView.FormsPlugin.Abstractions.CarouselViewControl carousel:
                    // A carousel shows the item at its position; the others lie off the screen beside it.
                    if (carousel.CurrentView != null)
                    {
                        Walk(carousel.CurrentView, x);
                    }
                    return;
                case Image image:
                    // Icons show when they take taps; pictures (a file of the phone's storage or a web address) always.
                    if (HasTap(image) || image.Source is UriImageSource || image.Source is FileImageSource { File: var file } && Path.IsPathRooted(file))
                    {
                        Item(image, "image " + Flat(image.Source?.ToString()), look);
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
                case Xamarin.Forms.Maps.Map map:
                    Shown(map);
                    Line(Indent("map" + string.Concat(map.Pins.Select(p => $" | pin {Flat(p.Label)} at {p.Position}"))));
                    return;
            }
            var before = _items.Count;
            var waiting = _looks.Count;
            if (look.Length > 0 && !_inRow)
            {
                _looks.Add(look);
            }
            var children = element.LogicalChildren.ToList();
            foreach (var child in children)
            {
                Walk(child, x);
            }
            // A box's look waits for the next item beside it; a container's stays with the items in it.
            if (children.Count > 0 && _looks.Count > waiting)
            {
                _looks.RemoveRange(waiting, _looks.Count - waiting);
            }
            if (element is View view && _items.Count == before && HasTap(view) && !(view.Parent is Cell))
            {
                Item(view, "(tap area)");
            }
        }

        private void ShowList(ListView list, double x)
        {
            Shown(list);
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

        private void Item(object target, string text, string look = "")
        {
            text += look + string.Concat(_looks);
            _looks.Clear();
            Line(Indent($"[{Add(target, text)}] {text}"));
        }

        // What the element's renderer painted on its native views: a tinted line, shapes (rounded corners with their fill, a border),
        // drawn rounded shapes, a clear icon at the right of a text field, a switch's thumb colour.
        private static string Look(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
            {
                return "";
            }
            var control = renderer.GetType().GetProperties().FirstOrDefault(p => p.Name == "Control")?.GetValue(renderer) as AView;
            var parts = new List<string>();
            foreach (var view in new[] { renderer.View, control }.Where(v => v != null).Distinct())
            {
                if (view.Background?.ColorFilter is PorterDuffColorFilter line)
                {
                    parts.Add("line " + Hex(line.Color));
                }
                if (view.Background is GradientDrawable shape)
                {
                    if (shape.CornerRadius > 0)
                    {
                        parts.Add("rounded" + (shape.Color.A > 0 ? " " + Hex(shape.Color) : ""));
                    }
                    if (shape.StrokeWidth > 0 && shape.StrokeColor.A > 0)
                    {
                        parts.Add("border " + Hex(shape.StrokeColor));
                    }
                }
                foreach (var drawn in view.Drawing?.RoundRects ?? new Canvas.RoundRect[0])
                {
                    if (drawn.Style == Paint.Style.Stroke ? drawn.StrokeWidth > 0 && drawn.Color.A > 0 : drawn.Color.A > 0)
                    {
                        parts.Add((drawn.Style == Paint.Style.Stroke ? "border " : drawn.Rx > 0 ? "● " : "■ ") + Hex(drawn.Color));
                    }
                }
            }
            if (control is Android.Widget.TextView field && field.GetCompoundDrawables()[2] != null)
            {
                parts.Add("✕");
            }
            if (control is Android.Widget.Switch toggle && toggle.ThumbDrawable?.ColorFilter is PorterDuffColorFilter thumb)
            {
                parts.Add("thumb " + Hex(thumb.Color));
            }
            return parts.Count == 0 ? "" : " {" + string.Join(", ", parts.Distinct()) + "}";
        }

        private static string Hex(Android.Graphics.Color color) =>
            color.A == 255 ? $"#{color.R:X2}{color.G:X2}{color.B:X2}" : color.ToString();

        private void Shown(VisualElement element)
        {
            if (!_covered)
            {
                _shown.Add(element);
            }
        }

        private int Add(object target, string text)
        {
            var number = _items.Count(i => i.Number > 0) + 1;
            _items.Add(new ScreenItem { Number = number, Target = target, Covered = _covered, Text = text });
            return number;
        }

        private string Indent(string line) => _inRow ? "    " + line : line;

        private void Line(string line) => _text.Append(line).Append('\n');
    }
}
