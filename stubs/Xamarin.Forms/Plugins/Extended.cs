// Stand-in of Xamarin.Forms.Extended (InfiniteScrollCollection, InfiniteScrollBehavior): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Forms.Extended;

public interface IInfiniteScrollLoader
{
    bool CanLoadMore { get; }

    Task LoadMoreAsync();
}

public interface IInfiniteScrollLoading
{
    bool IsLoadingMore { get; }

    event EventHandler<LoadingMoreEventArgs> LoadingMore;
}

public class LoadingMoreEventArgs : EventArgs
{
    public LoadingMoreEventArgs(bool isLoadingMore)
    {
        IsLoadingMore = isLoadingMore;
    }

    public bool IsLoadingMore { get; }
}

// A collection that fetches its next page through OnLoadMore and appends it.
public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader, IInfiniteScrollLoading
{
    private bool _isLoadingMore;
    private Task _current = Task.CompletedTask;

    public event EventHandler<LoadingMoreEventArgs> LoadingMore;

    public Action OnBeforeLoadMore { get; set; }

    public Action OnAfterLoadMore { get; set; }

    public Action<Exception> OnError { get; set; }

    public Func<bool> OnCanLoadMore { get; set; }

    public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

    public virtual bool CanLoadMore => OnCanLoadMore?.Invoke() ?? true;

    public bool IsLoadingMore
    {
        get => _isLoadingMore;
        private set
        {
            if (_isLoadingMore != value)
            {
                _isLoadingMore = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMore)));
                LoadingMore?.Invoke(this, new LoadingMoreEventArgs(value));
            }
        }
    }

    Task IInfiniteScrollLoader.LoadMoreAsync() => LoadMoreAsync();

    // Loads the next page; the first page always, later ones while OnCanLoadMore says so, or always when manualRefresh.
    public async Task LoadMoreAsync(bool manualRefresh = false)
    {
        if (IsLoadingMore)
        {
            if (!manualRefresh)
            {
                return;
            }
            await _current;
        }
        if (!manualRefresh && Count > 0 && !CanLoadMore)
        {
            return;
        }
        var load = LoadCoreAsync();
        _current = load;
        await load;
    }

    private async Task LoadCoreAsync()
    {
        IsLoadingMore = true;
        try
        {
            OnBeforeLoadMore?.Invoke();
            var items = OnLoadMore == null ? null : await OnLoadMore();
            if (items != null)
            {
                foreach (var item in items.ToList())
                {
                    Add(item);
                }
            }
            OnAfterLoadMore?.Invoke();
        }
        catch (Exception ex) when (OnError != null)
        {
            OnError(ex);
        }
        finally
        {
            IsLoadingMore = false;
        }
    }
}

// Loads more when the ListView reports that its last item appeared (ListView.ItemAppearing).
public class InfiniteScrollBehavior : Behavior<ListView>
{
    public static readonly BindableProperty IsLoadingMoreProperty = BindableProperty.Create(nameof(IsLoadingMore), typeof(bool),
        typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);

    private ListView _listView;
    private IInfiniteScrollLoading _loading;

    public bool IsLoadingMore
    {
        get => (bool)GetValue(IsLoadingMoreProperty);
        private set => SetValue(IsLoadingMoreProperty, value);
    }

    protected override void OnAttachedTo(ListView bindable)
    {
        base.OnAttachedTo(bindable);
        _listView = bindable;
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += OnListViewBindingContextChanged;
        bindable.PropertyChanged += OnListViewPropertyChanged;
        bindable.ItemAppearing += OnItemAppearing;
        WatchSource();
    }

    protected override void OnDetachingFrom(ListView bindable)
    {
        bindable.BindingContextChanged -= OnListViewBindingContextChanged;
        bindable.PropertyChanged -= OnListViewPropertyChanged;
        bindable.ItemAppearing -= OnItemAppearing;
        _listView = null;
        WatchSource();
        base.OnDetachingFrom(bindable);
    }

    private void OnListViewBindingContextChanged(object sender, EventArgs e)
    {
        BindingContext = _listView.BindingContext;
    }

    private void OnListViewPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
        {
            WatchSource();
        }
    }

    private void WatchSource()
    {
        if (_loading != null)
        {
            _loading.LoadingMore -= OnLoadingMore;
        }
        _loading = _listView?.ItemsSource as IInfiniteScrollLoading;
        if (_loading != null)
        {
            _loading.LoadingMore += OnLoadingMore;
            IsLoadingMore = _loading.IsLoadingMore;
        }
    }

    private void OnLoadingMore(object sender, LoadingMoreEventArgs e)
    {
        Device.BeginInvokeOnMainThread(() => IsLoadingMore = e.IsLoadingMore);
    }

    private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
        if (IsLoadingMore || !(_listView?.ItemsSource is IList items) || items.Count == 0 || !Equals(items[items.Count - 1], e.Item))
        {
            return;
        }
        if (items is IInfiniteScrollLoader loader && loader.CanLoadMore)
        {
            await loader.LoadMoreAsync();
        }
    }
}
