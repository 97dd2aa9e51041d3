// Stand-in of CarouselView.FormsPlugin (CarouselViewControl): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions;

public class PositionSelectedEventArgs : EventArgs
{
    public int NewValue { get; set; }
}

/// <summary>
/// NewValue is an int here and is set to the new Position; the plugin's ScrolledEventArgs carries a
/// double NewValue, the scroll progress, together with a Direction.
/// </summary>
public class ScrolledEventArgs : EventArgs
{
    public int NewValue { get; set; }
}

// Realises one view per item from ItemTemplate; Position says which one is shown.
public class CarouselViewControl : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable),
        typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate),
        typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).Rebuild());

    public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0,
        BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged((int)n));

    public static readonly BindableProperty ShowIndicatorsProperty =
        BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

    public static readonly BindableProperty IsSwipeEnabledProperty =
        BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselViewControl), true);

    private readonly List<View> _views = new List<View>();

    public event EventHandler<PositionSelectedEventArgs> PositionSelected;

    public event EventHandler<ScrolledEventArgs> Scrolled;

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

    public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

    public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }

    public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }

    // One view per item, in order.
    public IReadOnlyList<View> ItemViews => _views;

    public View CurrentView => Position >= 0 && Position < _views.Count ? _views[Position] : null;

    private void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
    {
        if (oldSource is INotifyCollectionChanged oldObservable)
        {
            oldObservable.CollectionChanged -= OnCollectionChanged;
        }
        if (newSource is INotifyCollectionChanged newObservable)
        {
            newObservable.CollectionChanged += OnCollectionChanged;
        }
        Rebuild();
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Device.BeginInvokeOnMainThread(Rebuild);
    }

    private void Rebuild()
    {
        foreach (var view in _views)
        {
            RemoveLogicalChild(view);
        }
        _views.Clear();
        foreach (var item in ItemsSource?.Cast<object>().ToList() ?? new List<object>())
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            _views.Add(view);
            AddLogicalChild(view);
        }
        if (_views.Count > 0 && Position >= _views.Count)
        {
            Position = _views.Count - 1;
        }
    }

    private void OnPositionChanged(int position)
    {
        // Scrolled is raised once per Position change, just before PositionSelected; the plugin
        // raises it repeatedly while a swipe is under way.
        Scrolled?.Invoke(this, new ScrolledEventArgs { NewValue = position });
        PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = position });
    }
}
