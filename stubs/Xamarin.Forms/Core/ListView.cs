// Stand-in of Xamarin.Forms (ListView, cells, DataTemplate): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms;

public enum ListViewCachingStrategy
{
    RetainElement,
    RecycleElement,
    RecycleElementAndDataTemplate = 3
}

public enum SeparatorVisibility
{
    Default,
    None
}

public enum ListViewSelectionMode
{
    None,
    Single
}

public enum ScrollToPosition
{
    MakeVisible,
    Start,
    Center,
    End
}

public class DataTemplate
{
    public DataTemplate()
    {
    }

    public DataTemplate(Type type)
    {
        LoadTemplate = () => Activator.CreateInstance(type);
    }

    public DataTemplate(Func<object> loadTemplate)
    {
        LoadTemplate = loadTemplate;
    }

    public Func<object> LoadTemplate { get; set; }

    public virtual object CreateContent()
    {
        return LoadTemplate?.Invoke();
    }
}

public abstract class DataTemplateSelector : DataTemplate
{
    public DataTemplate SelectTemplate(object item, BindableObject container)
    {
        var template = OnSelectTemplate(item, container);
        if (template is DataTemplateSelector)
        {
            throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
        }
        return template;
    }

    public override object CreateContent()
    {
        throw new InvalidOperationException("Call SelectTemplate(item, container) on a DataTemplateSelector");
    }

    protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
}

public abstract class Cell : Element
{
    public static readonly BindableProperty IsEnabledProperty = Prop.Make<Cell>(nameof(IsEnabled), typeof(bool), true);

    private bool _appeared;

    public event EventHandler Appearing;

    public event EventHandler Disappearing;

    public event EventHandler Tapped;

    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

    public double Height { get; set; } = -1;

    // True for the cells a grouped ListView makes for its group headers.
    public bool IsGroupHeader { get; internal set; }

    public void SendAppearing()
    {
        if (!_appeared)
        {
            _appeared = true;
            OnAppearing();
        }
    }

    public void SendDisappearing()
    {
        if (_appeared)
        {
            _appeared = false;
            OnDisappearing();
        }
    }

    /// <summary>
    /// This stub has an empty body, so it does nothing. In Xamarin.Forms, when the owning ListView
    /// has HasUnevenRows set, this call asks the platform to measure the cell again.
    /// </summary>
    public void ForceUpdateSize()
    {
    }

    protected virtual void OnAppearing()
    {
        Appearing?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnDisappearing()
    {
        Disappearing?.Invoke(this, EventArgs.Empty);
    }

    protected internal virtual void OnTapped()
    {
        Tapped?.Invoke(this, EventArgs.Empty);
    }
}

[ContentProperty("View")]
public class ViewCell : Cell
{
    private View _view;

    public View View
    {
        get => _view;
        set
        {
            if (_view == value)
            {
                return;
            }
            OnPropertyChanging(nameof(View));
            ReplaceLogicalChild(_view, value);
            _view = value;
            OnPropertyChanged(nameof(View));
        }
    }
}

public class TextCell : Cell
{
    public static readonly BindableProperty TextProperty = Prop.Make<TextCell>(nameof(Text), typeof(string));
    public static readonly BindableProperty DetailProperty = Prop.Make<TextCell>(nameof(Detail), typeof(string));
    public static readonly BindableProperty CommandProperty = Prop.Make<TextCell>(nameof(Command), typeof(ICommand));
    public static readonly BindableProperty CommandParameterProperty = Prop.Make<TextCell>(nameof(CommandParameter), typeof(object));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    protected internal override void OnTapped()
    {
        base.OnTapped();
        if (Command?.CanExecute(CommandParameter) == true)
        {
            Command.Execute(CommandParameter);
        }
    }
}

public class SelectedItemChangedEventArgs : EventArgs
{
    public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
    {
        SelectedItem = selectedItem;
        SelectedItemIndex = selectedItemIndex;
    }

    public object SelectedItem { get; }

    public int SelectedItemIndex { get; }
}

public class ItemTappedEventArgs : EventArgs
{
    public ItemTappedEventArgs(object group, object item, int itemIndex)
    {
        Group = group;
        Item = item;
        ItemIndex = itemIndex;
    }

    public object Group { get; }

    public object Item { get; }

    public int ItemIndex { get; }
}

public class ItemVisibilityEventArgs : EventArgs
{
    public ItemVisibilityEventArgs(object item, int itemIndex)
    {
        Item = item;
        ItemIndex = itemIndex;
    }

    public object Item { get; }

    public int ItemIndex { get; }
}

// A list that realises one cell per item (and per group header) from its templates, kept in step with ItemsSource.
public class ListView : View
{
    public static readonly BindableProperty ItemsSourceProperty = Prop.Make<ListView>(nameof(ItemsSource), typeof(IEnumerable), null,
        changed: (b, o, n) => ((ListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
    public static readonly BindableProperty ItemTemplateProperty = Prop.Make<ListView>(nameof(ItemTemplate), typeof(DataTemplate), null,
        changed: (b, o, n) => ((ListView)b).Rebuild());
    public static readonly BindableProperty IsGroupingEnabledProperty = Prop.Make<ListView>(nameof(IsGroupingEnabled), typeof(bool), false,
        changed: (b, o, n) => ((ListView)b).OnItemsSourceChanged(((ListView)b).ItemsSource, ((ListView)b).ItemsSource));
    public static readonly BindableProperty GroupHeaderTemplateProperty = Prop.Make<ListView>(nameof(GroupHeaderTemplate), typeof(DataTemplate), null,
        changed: (b, o, n) => ((ListView)b).Rebuild());
    public static readonly BindableProperty GroupDisplayBindingProperty = Prop.Make<ListView>(nameof(GroupDisplayBinding), typeof(BindingBase));
    public static readonly BindableProperty HasUnevenRowsProperty = Prop.Make<ListView>(nameof(HasUnevenRows), typeof(bool), false);
    public static readonly BindableProperty RowHeightProperty = Prop.Make<ListView>(nameof(RowHeight), typeof(int), -1);
    public static readonly BindableProperty SeparatorVisibilityProperty =
        Prop.Make<ListView>(nameof(SeparatorVisibility), typeof(SeparatorVisibility), SeparatorVisibility.Default);
    public static readonly BindableProperty SeparatorColorProperty = Prop.Make<ListView>(nameof(SeparatorColor), typeof(Color), Color.Default);
    public static readonly BindableProperty SelectionModeProperty =
        Prop.Make<ListView>(nameof(SelectionMode), typeof(ListViewSelectionMode), ListViewSelectionMode.Single);
    public static readonly BindableProperty SelectedItemProperty = Prop.Make<ListView>(nameof(SelectedItem), typeof(object), null,
        BindingMode.TwoWay, (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
    public static readonly BindableProperty IsPullToRefreshEnabledProperty = Prop.Make<ListView>(nameof(IsPullToRefreshEnabled), typeof(bool), false);
    public static readonly BindableProperty RefreshCommandProperty = Prop.Make<ListView>(nameof(RefreshCommand), typeof(ICommand));
    public static readonly BindableProperty IsRefreshingProperty = Prop.Make<ListView>(nameof(IsRefreshing), typeof(bool), false, BindingMode.TwoWay);
    public static readonly BindableProperty HeaderProperty = Prop.Make<ListView>(nameof(Header), typeof(object), null,
        changed: (b, o, n) => ((ListView)b).ReplaceLogicalChild(o as Element, n as Element));
    public static readonly BindableProperty FooterProperty = Prop.Make<ListView>(nameof(Footer), typeof(object), null,
        changed: (b, o, n) => ((ListView)b).ReplaceLogicalChild(o as Element, n as Element));

    private readonly List<Cell> _cells = new List<Cell>();
    private readonly List<INotifyCollectionChanged> _observed = new List<INotifyCollectionChanged>();
    private bool _rebuildPosted;

    public ListView()
    {
    }

    public ListView(ListViewCachingStrategy cachingStrategy)
    {
        CachingStrategy = cachingStrategy;
    }

    public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

    public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;

    public event EventHandler Refreshing;

    /// <summary>
    /// The strategy is stored but never read. Rebuild makes one cell per item whatever the value.
    /// In Xamarin.Forms, RecycleElement reuses cells instead, and the property can only be set
    /// through the constructor.
    /// </summary>
    public ListViewCachingStrategy CachingStrategy { get; set; }

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

    public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }

    public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }

    public BindingBase GroupDisplayBinding { get => (BindingBase)GetValue(GroupDisplayBindingProperty); set => SetValue(GroupDisplayBindingProperty, value); }

    public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }

    public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

    public SeparatorVisibility SeparatorVisibility
    {
        get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
        set => SetValue(SeparatorVisibilityProperty, value);
    }

    public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }

    public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }

    public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

    public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

    public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

    public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

    // The realised cells in display order: per group its header cell (IsGroupHeader) then its item cells.
    public IReadOnlyList<Cell> TemplatedItems => _cells;

    public void BeginRefresh()
    {
        IsRefreshing = true;
        Refreshing?.Invoke(this, EventArgs.Empty);
        if (RefreshCommand?.CanExecute(null) == true)
        {
            RefreshCommand.Execute(null);
        }
    }

    public void EndRefresh()
    {
        IsRefreshing = false;
    }

    // What the platform does when the user pulls the list down.
    public void SendRefreshing()
    {
        if (IsPullToRefreshEnabled && !IsRefreshing)
        {
            BeginRefresh();
        }
    }

    // Brings the item into view: the list reports it as appearing (infinite scrolling listens to this).
    public void ScrollTo(object item, ScrollToPosition position, bool animated)
    {
        // The stub does not scroll at all: it raises ItemAppearing at once. In Xamarin.Forms,
        // ScrollTo asks the renderer to scroll, and ItemAppearing comes later from the platform as
        // rows are shown.
        ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, IndexOf(item).Item2));
    }

    // What the platform does when a row's view is shown (bound by the list's adapter).
    public void SendCellAppearing(Cell cell)
    {
        ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, IndexOf(cell.BindingContext).Item2));
    }

    public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
    {
        ScrollTo(item, position, animated);
    }

    // What the platform does when the user taps a row.
    public void NotifyRowTapped(Cell cell)
    {
        if (cell == null || !cell.IsEnabled || !IsEnabled)
        {
            return;
        }
        cell.OnTapped();
        if (cell.IsGroupHeader)
        {
            return;
        }
        var item = cell.BindingContext;
        if (SelectionMode != ListViewSelectionMode.None)
        {
            SelectedItem = item;
        }
        var position = IndexOf(item);
        ItemTapped?.Invoke(this, new ItemTappedEventArgs(position.Item1, item, position.Item2));
    }

    private void OnSelectedItemChanged(object item)
    {
        ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : IndexOf(item).Item2));
    }

    private Tuple<object, int> IndexOf(object item)
    {
        if (ItemsSource == null)
        {
            return Tuple.Create<object, int>(null, -1);
        }
        if (!IsGroupingEnabled)
        {
            return Tuple.Create<object, int>(null, ItemsSource.Cast<object>().ToList().IndexOf(item));
        }
        foreach (var group in ItemsSource)
        {
            var index = (group as IEnumerable)?.Cast<object>().ToList().IndexOf(item) ?? -1;
            if (index >= 0)
            {
                return Tuple.Create(group, index);
            }
        }
        return Tuple.Create<object, int>(null, -1);
    }

    private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
    {
        Rebuild();
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (Device.IsInvokeRequired)
        {
            if (!_rebuildPosted)
            {
                _rebuildPosted = true;
                Device.BeginInvokeOnMainThread(Rebuild);
            }
            return;
        }
        if (_rebuildPosted || IsGroupingEnabled || sender != ItemsSource)
        {
            Rebuild();
            return;
        }
        if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= _cells.Count)
        {
            var index = e.NewStartingIndex;
            foreach (var item in e.NewItems)
            {
                _cells.Insert(index++, Realise(item, ItemTemplate, false));
            }
        }
        else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0
            && e.OldStartingIndex + e.OldItems.Count <= _cells.Count)
        {
            for (var i = 0; i < e.OldItems.Count; i++)
            {
                Release(_cells[e.OldStartingIndex]);
                _cells.RemoveAt(e.OldStartingIndex);
            }
        }
        else
        {
            Rebuild();
        }
    }

    private void Rebuild()
    {
        _rebuildPosted = false;
        foreach (var observed in _observed)
        {
            observed.CollectionChanged -= OnCollectionChanged;
        }
        _observed.Clear();
        foreach (var cell in _cells)
        {
            Release(cell);
        }
        _cells.Clear();
        var source = ItemsSource;
        if (source == null)
        {
            return;
        }
        Observe(source);
        foreach (var item in source.Cast<object>().ToList())
        {
            if (!IsGroupingEnabled)
            {
                _cells.Add(Realise(item, ItemTemplate, false));
                continue;
            }
            _cells.Add(Realise(item, GroupHeaderTemplate, true));
            if (item is IEnumerable group)
            {
                Observe(group);
                foreach (var child in group.Cast<object>().ToList())
                {
                    _cells.Add(Realise(child, ItemTemplate, false));
                }
            }
        }
    }

    private void Observe(IEnumerable source)
    {
        if (source is INotifyCollectionChanged observable)
        {
            observable.CollectionChanged += OnCollectionChanged;
            _observed.Add(observable);
        }
    }

    private Cell Realise(object item, DataTemplate template, bool header)
    {
        if (template is DataTemplateSelector selector)
        {
            template = selector.SelectTemplate(item, this);
        }
        var content = template?.CreateContent();
        var cell = content as Cell ?? (content is View view ? new ViewCell { View = view } : null);
        if (cell == null)
        {
            var textCell = new TextCell();
            if (header && GroupDisplayBinding != null)
            {
                textCell.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
            }
            else
            {
                textCell.Text = item?.ToString();
            }
            cell = textCell;
        }
        cell.IsGroupHeader = header;
        cell.BindingContext = item;
        AddLogicalChild(cell);
        // Every cell gets Appearing as soon as it is realised, whether or not its row is on
        // screen. In Xamarin.Forms, a cell's Appearing is raised by the platform when its row is
        // shown.
        cell.SendAppearing();
        return cell;
    }

    private void Release(Cell cell)
    {
        cell.SendDisappearing();
        RemoveLogicalChild(cell);
        foreach (var element in cell.Descendants().Prepend(cell))
        {
            element.UnapplyBindings();
        }
    }
}
