// Stand-in of Xamarin.Forms.Platform.Android (renderers): only the members the Alrerel renderers call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AListView = Android.Widget.ListView;
using ASwitch = Android.Widget.Switch;
using ATextChangedEventArgs = Android.Text.TextChangedEventArgs;
using AView = Android.Views.View;
using IInputFilter = Android.Text.IInputFilter;
using InputFilterLengthFilter = Android.Text.InputFilterLengthFilter;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    // The native view under which the renderers of an element's children go.
    internal interface IChildHost
    {
        ViewGroup ChildContainer { get; }
    }

    public static class ColorExtensions
    {
        // Color.Default has no Android value: it gives transparent.
        public static AColor ToAndroid(this Color self)
        {
            return self.IsDefault ? AColor.Transparent : new AColor(Byte(self.R), Byte(self.G), Byte(self.B), Byte(self.A));
        }

        private static byte Byte(double value) => (byte)Math.Round(255 * value);
    }

    // An effect on Android: its container is the element's renderer, its control the native view (the renderer's control, if any).
    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
        internal void SetViews(ViewGroup container, AView control)
        {
            Container = container;
            Control = control;
        }
    }

    // An Android view group that shows one element: it follows the element's property changes until disposed.
    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IChildHost, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        ViewGroup IChildHost.ChildContainer => ChildContainer;

        internal virtual ViewGroup ChildContainer => this;

        internal virtual AView BackgroundView => this;

        internal virtual Color ElementBackground => Element.BackgroundColor;

        /// <summary>
        /// A null element is accepted here and simply leaves the renderer without one, unlike
        /// Xamarin.Forms, whose SetElement throws ArgumentNullException for null.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            UpdateBackgroundColor();
            Invalidate();
            if (element != null)
            {
                element.EffectControlProvider = this;
            }
        }

        void IEffectControlProvider.RegisterEffect(Effect effect) => (effect as PlatformEffect)?.SetViews(this, BackgroundView);

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
            }
        }

        // The element learns the size its view was laid out at (as Forms' layout pass tells it).
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            Element?.SetSize(r - l, b - t);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnPropertyChanged;
            }
            base.Dispose(disposing);
        }

        // A shape background keeps its stroke and corners and takes the colour; any other background is replaced.
        internal void UpdateBackgroundColor()
        {
            var view = BackgroundView;
            if (view == null || Element == null || ElementBackground.IsDefault)
            {
                return;
            }
            if (view.Background is GradientDrawable shape)
            {
                shape.SetColor(ElementBackground.ToAndroid());
            }
            else
            {
                view.SetBackgroundColor(ElementBackground.ToAndroid());
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
            Invalidate();
        }
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// This stub sends the page nothing when the view is attached to or detached from the window,
    /// unlike Xamarin.Forms' page renderer, which sends Appearing and Disappearing then.
    /// </summary>
    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context)
            : base(context)
        {
        }
    }

    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        public BoxRenderer(Context context)
            : base(context)
        {
        }

        internal override Color ElementBackground => Element.Color.IsDefault ? Element.BackgroundColor : Element.Color;

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == BoxView.ColorProperty.PropertyName)
            {
                UpdateBackgroundColor();
            }
        }
    }

    // A renderer whose element is shown by one native control, its child.
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView BackgroundView => Control;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            if (control != null)
            {
                AddView(control);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                RemoveView(Control);
                Control.Dispose();
                Control = null;
            }
            base.Dispose(disposing);
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context)
            : base(context)
        {
        }
    }

    // The edit text shows Entry.Text and gives typed text back; focus goes both ways.
    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var editText = new FormsEditText(Context);
                    editText.TextChanged += OnNativeTextChanged;
                    editText.FocusChange += OnNativeFocusChange;
                    SetNativeControl(editText);
                }
                Control.Hint = e.NewElement.Placeholder;
                UpdateMaxLength();
                UpdateText();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == InputView.TextProperty.PropertyName)
            {
                UpdateText();
            }
            else if (e.PropertyName == InputView.PlaceholderProperty.PropertyName)
            {
                Control.Hint = Element.Placeholder;
            }
            else if (e.PropertyName == InputView.MaxLengthProperty.PropertyName)
            {
                UpdateMaxLength();
            }
            else if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName && Element.IsFocused != Control.IsFocused)
            {
                if (Element.IsFocused)
                {
                    Control.RequestFocus();
                }
                else
                {
                    Control.ClearFocus();
                }
            }
        }

        private void UpdateText()
        {
            var text = Element.Text ?? "";
            if (Control.Text != text)
            {
                Control.Text = text;
            }
        }

        private void UpdateMaxLength()
        {
            // This stub replaces every filter on the edit text and leaves text already longer than
            // MaxLength as it is; Xamarin.Forms swaps only its own length filter, keeps the
            // others, and cuts such text down to MaxLength.
            Control.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(Element.MaxLength) });
        }

        private void OnNativeTextChanged(object sender, ATextChangedEventArgs e)
        {
            if (Element != null && (Element.Text ?? "") != Control.Text)
            {
                ((IElementController)Element).SetValueFromRenderer(InputView.TextProperty, Control.Text);
            }
        }

        private void OnNativeFocusChange(object sender, AView.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                Element?.Focus();
            }
            else
            {
                Element?.Unfocus();
            }
        }
    }

    // The edit text shows the selected item (or the title as hint).
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // No click handler is set, so tapping the field opens nothing here;
                    // Xamarin.Forms' picker field shows a dialog listing the items to choose from.
                    SetNativeControl(new EditText(Context) { FocusableInTouchMode = false });
                }
                UpdatePicker();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.TitleProperty.PropertyName || e.PropertyName == Picker.SelectedIndexProperty.PropertyName
                || e.PropertyName == Picker.ItemsSourceProperty.PropertyName)
            {
                UpdatePicker();
            }
        }

        private void UpdatePicker()
        {
            var index = Element.SelectedIndex;
            Control.Hint = Element.Title;
            Control.Text = index >= 0 && index < Element.Items.Count ? Element.Items[index] : "";
        }
    }

    // The search view's query and SearchBar.Text follow each other; submitting presses the search button.
    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        public SearchBarRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var searchView = new SearchView(Context);
                    searchView.QueryTextChange += OnQueryTextChange;
                    searchView.QueryTextSubmit += OnQueryTextSubmit;
                    SetNativeControl(searchView);
                }
                Control.QueryHint = e.NewElement.Placeholder;
                UpdateText();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == InputView.TextProperty.PropertyName)
            {
                UpdateText();
            }
            else if (e.PropertyName == InputView.PlaceholderProperty.PropertyName)
            {
                Control.QueryHint = Element.Placeholder;
            }
        }

        private void UpdateText()
        {
            var text = Element.Text ?? "";
            if (Control.Query != text)
            {
                Control.SetQuery(text, false);
            }
        }

        private void OnQueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            if (Element != null && (Element.Text ?? "") != e.NewText)
            {
                ((IElementController)Element).SetValueFromRenderer(InputView.TextProperty, e.NewText);
            }
        }

        private void OnQueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            Element?.OnSearchButtonPressed();
            // The search view keeps its focus after a submit here, unlike Xamarin.Forms, which
            // clears the control's focus once the search button is pressed.
            e.Handled = true;
        }
    }

    public class SwitchRenderer : ViewRenderer<Switch, ASwitch>
    {
        public SwitchRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var nativeSwitch = new ASwitch(Context);
                    nativeSwitch.CheckedChange += OnCheckedChange;
                    SetNativeControl(nativeSwitch);
                }
                Control.Checked = e.NewElement.IsToggled;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Switch.IsToggledProperty.PropertyName)
            {
                Control.Checked = Element.IsToggled;
            }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            ((IElementController)Element)?.SetValueFromRenderer(Switch.IsToggledProperty, e.IsChecked);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new TextView(Context));
                }
                UpdateText();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // Text wins over FormattedText here, and spans lose their styling through ToString;
            // Xamarin.Forms shows a set FormattedText, with its span styles, ahead of Text.
            Control.Text = Element.Text ?? Element.FormattedText?.ToString() ?? "";
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var button = new AButton(Context);
                    button.Click += (s, a) => Element?.SendClicked();
                    SetNativeControl(button);
                }
                Control.Text = e.NewElement.Text ?? "";
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName)
            {
                Control.Text = Element.Text ?? "";
            }
        }
    }

    // Progress 0..1000 stands for Minimum..Maximum; the user's drags set Value.
    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        private const int Steps = 1000;

        public SliderRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var seekBar = new SeekBar(Context) { Max = Steps };
                    seekBar.ProgressChanged += OnProgressChanged;
                    SetNativeControl(seekBar);
                }
                UpdateProgress();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Slider.ValueProperty.PropertyName || e.PropertyName == Slider.MinimumProperty.PropertyName
                || e.PropertyName == Slider.MaximumProperty.PropertyName)
            {
                UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            var range = Element.Maximum - Element.Minimum;
            Control.Progress = range <= 0 ? 0 : (int)Math.Round((Element.Value - Element.Minimum) / range * Steps);
        }

        private void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            if (e.FromUser && Element != null)
            {
                var value = Element.Minimum + (Element.Maximum - Element.Minimum) * e.Progress / Steps;
                ((IElementController)Element).SetValueFromRenderer(Slider.ValueProperty, value);
            }
        }
    }

    // The cells' views are the rows of the native list; a tap on row n taps cell n. Each frame shows the rows not shown yet
    // (the phone's screen has room for every row), and the list reports them as appearing.
    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        private readonly HashSet<Cell> _shown = new HashSet<Cell>();

        public ListViewRenderer(Context context)
            : base(context)
        {
        }

        internal override ViewGroup ChildContainer => Control ?? (ViewGroup)this;

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var list = new AListView(Context);
                list.ItemClick += OnItemClick;
                SetNativeControl(list);
            }
            base.OnElementChanged(e);
        }

        internal void DrawRows()
        {
            var cells = Element?.TemplatedItems.Where(c => !c.IsGroupHeader).ToList() ?? new List<Cell>();
            _shown.IntersectWith(cells);
            foreach (var cell in cells.Where(_shown.Add))
            {
                Element.SendCellAppearing(cell);
            }
        }

        private void OnItemClick(object sender, AListView.ItemClickEventArgs e)
        {
            var cells = Element?.TemplatedItems;
            if (cells != null && e.Position >= 0 && e.Position < cells.Count)
            {
                Element.NotifyRowTapped(cells[e.Position]);
            }
        }
    }
}
