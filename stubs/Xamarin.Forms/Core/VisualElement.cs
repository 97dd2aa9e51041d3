// Stand-in of Xamarin.Forms (VisualElement, View and the layouts): only the members Alrerel calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms;

/// <summary>
/// Mirrors VisualElement, View and the layout classes as plain bindable properties and child
/// collections. Nothing here measures or arranges: sizes change only through SetSize, focus only
/// through Focus and Unfocus, and grid placement lives solely in the attached Row, Column and span
/// values that Grid.Children.Add writes.
/// </summary>
public interface IAnimatable
{
    void BatchBegin();

    void BatchCommit();
}

public class FocusEventArgs : EventArgs
{
    public FocusEventArgs(VisualElement visualElement, bool isFocused)
    {
        VisualElement = visualElement;
        IsFocused = isFocused;
    }

    public bool IsFocused { get; }

    public VisualElement VisualElement { get; }
}

public class VisualElement : Element, IAnimatable
{
    public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
        propertyChanged: (b, o, n) =>
        {
            ((Style)o)?.Unapply(b);
            ((Style)n)?.Apply(b);
        });

    public static readonly BindableProperty IsVisibleProperty = Create(nameof(IsVisible), typeof(bool), true);

    public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
        coerceValue: (b, v) => (bool)v && ((VisualElement)b).IsEnabledCore);

    public static readonly BindableProperty InputTransparentProperty = Create(nameof(InputTransparent), typeof(bool), false);

    public static readonly BindableProperty OpacityProperty = Create(nameof(Opacity), typeof(double), 1d);

    public static readonly BindableProperty BackgroundColorProperty = Create(nameof(BackgroundColor), typeof(Color), Color.Default);

    public static readonly BindableProperty WidthRequestProperty = Create(nameof(WidthRequest), typeof(double), -1d);

    public static readonly BindableProperty HeightRequestProperty = Create(nameof(HeightRequest), typeof(double), -1d);

    public static readonly BindableProperty MinimumWidthRequestProperty = Create(nameof(MinimumWidthRequest), typeof(double), -1d);

    public static readonly BindableProperty MinimumHeightRequestProperty = Create(nameof(MinimumHeightRequest), typeof(double), -1d);

    public static readonly BindableProperty TranslationXProperty = Create(nameof(TranslationX), typeof(double), 0d);

    public static readonly BindableProperty TranslationYProperty = Create(nameof(TranslationY), typeof(double), 0d);

    public static readonly BindableProperty ScaleProperty = Create(nameof(Scale), typeof(double), 1d);

    public static readonly BindableProperty RotationProperty = Create(nameof(Rotation), typeof(double), 0d);

    private static readonly BindablePropertyKey WidthPropertyKey =
        BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);

    public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;

    private static readonly BindablePropertyKey HeightPropertyKey =
        BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);

    public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;

    private static readonly BindablePropertyKey IsFocusedPropertyKey =
        BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

    public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

    private ResourceDictionary _resources;
    private INavigation _navigation;
    private ElementCollection<TriggerBase> _triggers;
    private ElementCollection<Behavior> _behaviors;

    public event EventHandler<FocusEventArgs> Focused;

    public event EventHandler<FocusEventArgs> Unfocused;

    public INavigation Navigation => _navigation ?? (_navigation = new NavigationProxy(this));

    public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

    public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }

    public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }

    public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

    public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }

    public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }

    public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }

    public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }

    public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }

    public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }

    public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }

    public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }

    public double Width => (double)GetValue(WidthProperty);

    public double Height => (double)GetValue(HeightProperty);

    public bool IsFocused => (bool)GetValue(IsFocusedProperty);

    public ResourceDictionary Resources
    {
        get => ResourcesOrNull ?? (Resources = new ResourceDictionary());
        set
        {
            if (_resources != null)
            {
                _resources.ValuesChanged -= OnResourcesChanged;
            }
            _resources = value;
            if (value != null)
            {
                value.ValuesChanged += OnResourcesChanged;
                OnResourcesChanged(null);
            }
        }
    }

    public IList<TriggerBase> Triggers => _triggers ?? (_triggers = new ElementCollection<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this)));

    public IList<Behavior> Behaviors => _behaviors ?? (_behaviors = new ElementCollection<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this)));

    internal override ResourceDictionary ResourcesOrNull => _resources;

    protected virtual bool IsEnabledCore => true;

    /// <summary>
    /// Focus sets IsFocused itself and returns true whenever the element is enabled. In
    /// Xamarin.Forms, Focus asks the platform renderer through FocusChangeRequested and returns
    /// whether the renderer accepted, so without a renderer it returns false.
    /// </summary>
    public bool Focus()
    {
        if (!IsEnabled)
        {
            return false;
        }
        if (!IsFocused)
        {
            SetValue(IsFocusedPropertyKey, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
        }
        return true;
    }

    public void Unfocus()
    {
        // The flag is cleared here directly. In Xamarin.Forms, Unfocus only sends a request to the
        // renderer, and the renderer then updates IsFocused.
        if (IsFocused)
        {
            SetValue(IsFocusedPropertyKey, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    // The platform reports the size it gave the element.
    public void SetSize(double width, double height)
    {
        SetValue(WidthPropertyKey, width);
        SetValue(HeightPropertyKey, height);
    }

    /// <summary>
    /// Both batch methods are empty here, so nothing is deferred. Xamarin.Forms counts nested
    /// batches and raises BatchCommitted when the outermost BatchCommit closes.
    /// </summary>
    public void BatchBegin()
    {
    }

    public void BatchCommit()
    {
    }

    protected void RefreshIsEnabledProperty()
    {
        CoerceValue(IsEnabledProperty);
    }

    internal static BindableProperty Create(string name, Type type, object defaultValue, BindingMode mode = BindingMode.OneWay,
        BindableProperty.BindingPropertyChangedDelegate changed = null)
    {
        return BindableProperty.Create(name, type, typeof(VisualElement), defaultValue, mode, propertyChanged: changed);
    }

    private void OnResourcesChanged(ICollection<string> keys)
    {
        ApplyDynamicResources(keys);
    }
}

public class View : VisualElement
{
    public static readonly BindableProperty MarginProperty =
        BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

    public static readonly BindableProperty HorizontalOptionsProperty =
        BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

    public static readonly BindableProperty VerticalOptionsProperty =
        BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

    private ElementCollection<IGestureRecognizer> _gestureRecognizers;

    public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

    public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }

    public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

    public IList<IGestureRecognizer> GestureRecognizers =>
        _gestureRecognizers ?? (_gestureRecognizers = ElementCollection<IGestureRecognizer>.Logical(this));
}

public abstract class Layout : View
{
    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

    public static readonly BindableProperty IsClippedToBoundsProperty =
        BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

    public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

    internal static BindableProperty CreateContentProperty(Type declaringType)
    {
        return BindableProperty.Create("Content", typeof(View), declaringType, null,
            propertyChanged: (b, o, n) => ((Element)b).ReplaceLogicalChild((Element)o, (Element)n));
    }
}

[ContentProperty("Children")]
public abstract class Layout<T> : Layout where T : View
{
    private readonly IList<T> _children;

    protected Layout()
    {
        _children = ElementCollection<T>.Logical(this);
    }

    internal Layout(IList<T> children)
    {
        _children = children;
    }

    public IList<T> Children => _children;
}

public enum StackOrientation
{
    Vertical,
    Horizontal
}

public class StackLayout : Layout<View>
{
    public static readonly BindableProperty OrientationProperty =
        BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

    public static readonly BindableProperty SpacingProperty =
        BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

    public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

    public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
}

public sealed class RowDefinition : BindableObject
{
    public static readonly BindableProperty HeightProperty =
        BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

    public RowDefinition()
    {
    }

    public RowDefinition(GridLength height)
    {
        Height = height;
    }

    public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
}

public sealed class ColumnDefinition : BindableObject
{
    public static readonly BindableProperty WidthProperty =
        BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

    public ColumnDefinition()
    {
    }

    public ColumnDefinition(GridLength width)
    {
        Width = width;
    }

    public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
}

public sealed class RowDefinitionCollection : ObservableCollection<RowDefinition>
{
}

public sealed class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition>
{
}

public class Grid : Layout<View>
{
    public static readonly BindableProperty RowProperty = Attached("Row", 0);

    public static readonly BindableProperty ColumnProperty = Attached("Column", 0);

    public static readonly BindableProperty RowSpanProperty = Attached("RowSpan", 1);

    public static readonly BindableProperty ColumnSpanProperty = Attached("ColumnSpan", 1);

    public static readonly BindableProperty RowSpacingProperty =
        BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);

    public static readonly BindableProperty ColumnSpacingProperty =
        BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

    public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions),
        typeof(RowDefinitionCollection), typeof(Grid), null, defaultValueCreator: b => new RowDefinitionCollection());

    public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions),
        typeof(ColumnDefinitionCollection), typeof(Grid), null, defaultValueCreator: b => new ColumnDefinitionCollection());

    public Grid()
        : this(new GridChildren())
    {
    }

    private Grid(GridChildren children)
        : base(children)
    {
        children.Owner = this;
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);

        void Add(View view, int left, int right, int top, int bottom);
    }

    public new IGridList<View> Children => (IGridList<View>)base.Children;

    public RowDefinitionCollection RowDefinitions
    {
        get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
        set => SetValue(RowDefinitionsProperty, value);
    }

    public ColumnDefinitionCollection ColumnDefinitions
    {
        get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
        set => SetValue(ColumnDefinitionsProperty, value);
    }

    public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }

    public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

    public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

    public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

    public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

    public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

    public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

    public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

    public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

    public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

    private static BindableProperty Attached(string name, int defaultValue)
    {
        return BindableProperty.CreateAttached(name, typeof(int), typeof(Grid), defaultValue);
    }

    private sealed class GridChildren : ObservableCollection<View>, IGridList<View>
    {
        public Grid Owner;

        public void Add(View view, int left, int top)
        {
            Add(view, left, left + 1, top, top + 1);
        }

        /// <summary>
        /// No arguments are checked here. Negative positions are stored as given, and each span is
        /// clamped to at least 1, so left 3 and right 2 give a column span of Math.Max(1, -1),
        /// which is 1. Xamarin.Forms throws ArgumentOutOfRangeException for a negative left or top,
        /// or when right is not above left or bottom is not above top, and throws
        /// ArgumentNullException for a null view.
        /// </summary>
        public void Add(View view, int left, int right, int top, int bottom)
        {
            SetColumn(view, left);
            SetRow(view, top);
            SetColumnSpan(view, Math.Max(1, right - left));
            SetRowSpan(view, Math.Max(1, bottom - top));
            Add(view);
        }

        protected override void InsertItem(int index, View item)
        {
            base.InsertItem(index, item);
            Owner.AddLogicalChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Owner.RemoveLogicalChild(item);
        }

        protected override void SetItem(int index, View item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Owner.ReplaceLogicalChild(old, item);
        }

        protected override void ClearItems()
        {
            var items = new List<View>(this);
            base.ClearItems();
            items.ForEach(Owner.RemoveLogicalChild);
        }
    }
}

public enum ScrollOrientation
{
    Vertical,
    Horizontal,
    Both,
    Neither
}

[ContentProperty("Content")]
public class ScrollView : Layout
{
    public static readonly BindableProperty ContentProperty = CreateContentProperty(typeof(ScrollView));

    public static readonly BindableProperty OrientationProperty =
        BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
}

[ContentProperty("Content")]
public class ContentView : Layout
{
    public static readonly BindableProperty ContentProperty = CreateContentProperty(typeof(ContentView));

    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

public class Frame : ContentView
{
    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);

    public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;

    public static readonly BindableProperty HasShadowProperty =
        BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

    public Frame()
    {
        Padding = new Thickness(20);
    }

    public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

    public Color OutlineColor { get => BorderColor; set => BorderColor = value; }

    public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
}

[ContentProperty("Content")]
public class ContentPresenter : Layout
{
    public static readonly BindableProperty ContentProperty = CreateContentProperty(typeof(ContentPresenter));

    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

public class ControlTemplate
{
    private readonly Func<object> _create;

    public ControlTemplate(Type type)
    {
        _create = () => Activator.CreateInstance(type);
    }

    public ControlTemplate(Func<object> createTemplate)
    {
        _create = createTemplate;
    }

    public object CreateContent()
    {
        return _create();
    }
}
