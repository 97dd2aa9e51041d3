/*
 * Base class for a paged, searchable list. LoadItemsCommand empties the subclass's accumulated
 * PagedList, fetches one page through LoadItemsAsync and rebuilds Items; RefreshCommand runs that
 * same load for pull-to-refresh. Items is an InfiniteScrollCollection that fetches further pages
 * and appends them to GetCurrentItems. SearchQuery only filters the items already held, rebuilding
 * Items without fetching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms.Extended;

namespace Alrerel.Core
{
    public abstract class ListingViewModel<T> : BaseViewModel
    {
        private InfiniteScrollCollection<T> _items;
        private string _searchQuery;
        private bool _initialized;
        private bool _isRefreshing;
        private bool _hasData;

        protected ListingViewModel(ITracker tracker, INavigationService navigationService)
            : base(tracker, navigationService)
        {
            LoadItemsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // A load starts again from the first page: LoadItemsAsync pages on from the items shown.
                GetCurrentItems().Clear();
                // Items stays null until the first page is in; ShowItems then replaces it.
                Items = null;
                GetCurrentItems().AddRange(await LoadItemsAsync());
                ShowItems();
                Initialized = true;
                return true;
            });
            LoadItemsCommand.IsExecuting.ToProperty(this, vm => vm.IsLoading, out _isLoading);
            // Load failures go to HandleException instead of ReactiveUI's default exception
            // handler.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));

            RefreshCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // A failed load is shown by LoadItemsCommand's own handler; the spinner stops either way.
                await LoadItemsCommand.Execute().Catch(Observable.Return(false));
                IsRefreshing = false;
            });

            // Skip(1) drops the value WhenAnyValue sends on subscribing, so Items is first built
            // by a load, not here.
            this.WhenAnyValue(vm => vm.SearchQuery).Skip(1).Subscribe(_ => ShowItems());
        }

        public int PageSize { get; set; } = 20;

        public string EmptyStateLabelText => Strings.no_results;

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; }

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

        public InfiniteScrollCollection<T> Items
        {
            get => _items;
            set => this.RaiseAndSetIfChanged(ref _items, value);
        }

        public string SearchQuery
        {
            get => _searchQuery;
            set => this.RaiseAndSetIfChanged(ref _searchQuery, value);
        }

        public bool Initialized
        {
            get => _initialized;
            set => this.RaiseAndSetIfChanged(ref _initialized, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => this.RaiseAndSetIfChanged(ref _isRefreshing, value);
        }

        public bool HasData
        {
            get => _hasData;
            set => this.RaiseAndSetIfChanged(ref _hasData, value);
        }

        protected abstract Task<PagedList<T>> LoadItemsAsync();

        protected abstract PagedList<T> GetCurrentItems();

        private void ShowItems()
        {
            // A new collection is built each time, holding only the held items that match
            // SearchQuery. More pages load only with an empty query and fewer items held than
            // TotalResults: 20 held of 45 loads on, 45 of 45 stops.
            Items = new InfiniteScrollCollection<T>
            {
                OnCanLoadMore = () => string.IsNullOrEmpty(SearchQuery) && GetCurrentItems().Items.Count < GetCurrentItems().TotalResults,
                OnLoadMore = async () =>
                {
                    // The page is appended to GetCurrentItems and returned for the collection to
                    // add to Items. It is not filtered, because paging runs only without a query.
                    var page = await LoadItemsAsync();
                    GetCurrentItems().AddRange(page);
                    return page.Items;
                }
            };
            foreach (var item in GetCurrentItems().Items.Where(Matches))
                Items.Add(item);
            // HasData turns false when no held item matches, for example a query with no hits.
            HasData = Items.Any();
        }

        /// <summary>
        /// An item matches when any public string property contains the query, ignoring case. Null
        /// properties never match, and a blank query matches every item. Example: "ann" matches a
        /// Name of "Joanna".
        /// </summary>
        private bool Matches(T item)
        {
            return string.IsNullOrWhiteSpace(SearchQuery) || typeof(T).GetProperties()
                .Where(p => p.PropertyType == typeof(string))
                .Any(p => ((string)p.GetValue(item))?.IndexOf(SearchQuery, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
