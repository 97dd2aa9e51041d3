/*
 * A view model for a searchable, paged list of reports that loads pages from the API service into
 * an infinite-scroll collection. A refresh, a reload and a search all follow the same path: reset
 * the total, clear the list, then ask the collection to load its first page. Typing in the search
 * box is throttled and then runs the search command. Selecting a report navigates to a detail
 * page. Busy flags, HasData and the empty-state text are raised as properties for the view.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Core;
using Alrerel.Helpers;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms.Extended;

namespace Alrerel.Reports
{
    public class ReportsListViewModel : BaseViewModel
    {
        readonly IApiService _apiService;
        /// <summary>
        /// Number of reports asked for per page; the offset of each request is the current item
        /// count.
        /// </summary>
        int pageSize = 25;
        /// <summary>
        /// Total result count from the last page received; OnCanLoadMore compares it with the
        /// loaded count, so it is reset to 0 before each reload.
        /// </summary>
        int total;
        Core.Command _RefreshCommand;
        bool _Initialized;
        bool _HasData;
        bool _IsRefreshing;
        bool _CanRefresh;
        InfiniteScrollCollection<LiteReport> _Reports;
        LiteReport _SelectedReport;
        bool _IsWorking;
        ReactiveCommand<string, Unit> _search;
        string _SearchQuery;
        string _EmptyStateLabelText;

        public ReactiveCommand<LiteReport, Unit> ReportDetail { get; set; }

        public ReactiveCommand<Unit, Unit> Refresh { get; set; }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        public ReportsListViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null,
            IApiService apiService = null)
            : base(
                  tracker ?? Locator.Current.GetService<ITracker>(),
                  navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve(apiService);

            ReportDetail = ReactiveCommand.CreateFromTask<LiteReport>(async p => {
                // The selection is cleared first so that picking the same report again still
                // changes SelectedReport and opens it again.
                SelectedReport = null;
                // Group notifications open a different detail route; both routes get the report
                // and its title.
                var path = p.GroupNotification ? "groupreportdetail" : "reportdetail";
                await Navigate(
                    path,
                    new Dictionary<string, object> {
                        { "item", p },
                        { "title", p.Title }
                        });
            });

            ReportDetail.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);

            // Handle Details

            this.WhenAnyValue(vm => vm.SelectedReport)
            .Where(p => p != null)
            .InvokeCommand(ReportDetail);

            Refresh = ReactiveCommand.CreateFromTask(async () => {
                total = 0;
                Reports.Clear();
                await Reports.LoadMoreAsync(manualRefresh: true);
            });

            LoadItemsCommand = ReactiveCommand.CreateFromTask(async _ => {
                await Refresh.Execute();
                return true;
            });
            // IsLoading is true while the reload runs or while a detail page is being opened.
            LoadItemsCommand
                .IsExecuting.CombineLatest(ReportDetail.IsExecuting, (loading, opening) => loading || opening).StartWith(false)
                .ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);

            LoadItemsCommand.ThrownExceptions
                .Subscribe(async ex => {
                    await HandleException(ex);
                });

            // Initialized becomes true only after a reload finishes without an exception.
            LoadItemsCommand.Subscribe(loaded => {
                Initialized = true;
            });

            // Infinite Scroll
            Reports = new InfiniteScrollCollection<LiteReport>
            {
                OnLoadMore = async () =>
                {
                    Exception exception = null;
                    PagedList<LiteReport> items = null;
                    try
                    {
                        // The offset is the number of reports already shown. With 60 results, the
                        // third call asks for 25 items starting at 50 and gets 10 back.
                        items = await _apiService.SearchReportsAsync(SearchQuery, pageSize, Reports.Count);
                        // If the service returns null, total stays at its reset value of 0, so no
                        // further pages are requested.
                        if (items != null)
                        {
                            total = items.TotalResults;
                            HasData = items.TotalResults > 0;
                        }
                        // The empty-state text depends on whether a search is active. It is set on
                        // every successful call, even when results exist.
                        EmptyStateLabelText = string.IsNullOrEmpty(SearchQuery) ? Strings.there_are_no_current_reports_try_again_later : Strings.there_are_no_reports_that_match_your_search;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }

                    if (exception != null)
                    {
                        // If data has been loaded then set HasData to true
                        HasData = Reports != null && Reports.Count > 0;

                        await HandleException(exception, false, true, false, true);
                        return null;
                    }

                    return items?.Items;
                },
                OnCanLoadMore = () =>
                {
                    // In the 60-result example, loading stops once the count reaches 60.
                    return total > Reports.Count;
                }
            };

            RefreshCommand = new Core.Command(async (p) => {
                Exception exception = null;
            
                try
                {
                    // A call with no parameter shows the pull-to-refresh indicator; a call with
                    // any parameter reloads without it.
                    IsRefreshing = p == null;
                    IsWorking = false;
                    total = 0;
                    Reports.Clear();
                    await Reports.LoadMoreAsync(manualRefresh: true);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            
                if (exception != null)
                {
                    await HandleException(exception);
                }
            
                // The indicator is cleared whether or not the reload failed.
                IsRefreshing = false;
            });

            // The parameter is not used; OnLoadMore reads the SearchQuery property itself.
            Func<string, Task> doSearch = async searchQuery => {
                total = 0;
                Reports.Clear();
                await Reports.LoadMoreAsync(manualRefresh: true);
            };

            // Search is allowed for any non-null query, including an empty one, which reloads the
            // unfiltered list.
            IObservable<bool> canExecuteSearch =
                this.WhenAnyValue(vm => vm.SearchQuery)
                   .Select(searchQuery => searchQuery != null)
                   .DistinctUntilChanged();

            // The command can run only while no search is running. WhenAnyObservable follows the
            // Search property, so it picks up the command once it is assigned here.
            Search = ReactiveCommand.CreateFromTask(doSearch, canExecuteSearch.CombineLatest(
               this.WhenAnyObservable(x => x.Search.IsExecuting).DistinctUntilChanged(),
                               (hasSearchQuery, isExecuting) => hasSearchQuery && !isExecuting).DistinctUntilChanged());

            // A search runs 0.4 s after the last change to the query, on the main thread. Changes
            // that arrive while the command cannot execute are skipped.
            this
                .WhenAnyValue(x => x.SearchQuery)
                .Throttle(TimeSpan.FromSeconds(0.4), TaskPoolScheduler.Default)
                .Do(x => { })
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(Search);
        }

        /// <summary>
        /// Command used by the view for pull-to-refresh and for reloads started by code.
        /// </summary>
        public Core.Command RefreshCommand
        {
            get => _RefreshCommand;
            set => this.RaiseAndSetIfChanged(ref _RefreshCommand, value);
        }

        public ReactiveCommand<string, Unit> Search
        {
            get => _search;
            private set => this.RaiseAndSetIfChanged(ref _search, value);
        }

        public bool Initialized
        {
            get => _Initialized;
            set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
        }

        public bool HasData
        {
            get => _HasData;
            set { this.RaiseAndSetIfChanged(ref _HasData, value); }
        }

        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => this.RaiseAndSetIfChanged(ref _IsRefreshing, value);
        }

        public bool CanRefresh
        {
            get => _CanRefresh;
            set { this.RaiseAndSetIfChanged(ref _CanRefresh, value); }
        }

        public InfiniteScrollCollection<LiteReport> Reports
        {
            get => _Reports;
            set => this.RaiseAndSetIfChanged(ref _Reports, value);
        }

        /// <summary>
        /// Setting a non-null value opens that report's detail page; the detail command then resets
        /// it to null.
        /// </summary>
        public LiteReport SelectedReport
        {
            get => _SelectedReport;
            set => this.RaiseAndSetIfChanged(ref _SelectedReport, value);
        }

        /// <summary>
        /// Only ever set to false by RefreshCommand.
        /// </summary>
        public bool IsWorking
        {
            get => _IsWorking;
            set => this.RaiseAndSetIfChanged(ref _IsWorking, value);
        }

        public string SearchQuery
        {
            get => _SearchQuery;
            set => this.RaiseAndSetIfChanged(ref _SearchQuery, value);
        }

        /// <summary>
        /// Message shown when the list is empty. It changes between the no-reports and no-matches
        /// text.
        /// </summary>
        public string EmptyStateLabelText
        {
            get => _EmptyStateLabelText;
            set => this.RaiseAndSetIfChanged(ref _EmptyStateLabelText, value);
        }
    }
}
