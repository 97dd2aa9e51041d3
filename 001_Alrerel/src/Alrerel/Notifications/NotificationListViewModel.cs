/*
 * Drives a paged, searchable list of notifications. Items is an infinite-scroll collection whose
 * OnLoadMore fetches the next page from the API, using SearchQuery, pageSize and the current item
 * count as offset. It records the reported total so that OnCanLoadMore stops once every result is
 * held. Search runs after a throttled change to SearchQuery, Refresh runs on pull or on a
 * "RefreshNotifications" message, and both reset total, clear Items and reload from offset zero.
 * Selecting a row navigates to its detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Alrerel.Core.Interfaces;

namespace Alrerel.Notifications
{
	public class NotificationListViewModel : BaseViewModel
	{

		IApiService _apiService;
		IAppState _appState;
		private ILogsFileService _logsFileService;
		/// <summary>
		/// Page size sent to the API. With Items.Count as the offset, successive pages start at 0,
		/// 25, 50 and so on.
		/// </summary>
		int pageSize = 25;
		/// <summary>
		/// TotalResults from the last page that returned. For example, total 60 with 50 items
		/// loaded lets OnCanLoadMore allow one more page.
		/// </summary>
		int total = 0;

		public ReactiveCommand<LiteNotification, Unit> NotificationDetail { get; set; }
		public ReactiveCommand<Unit, Unit> Refresh { get; set; }
		public ReactiveCommand<Unit, Unit> CreateNotification { get; set; }
		public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
		public ReactiveCommand<Unit, Unit> Appearing { get; set; }

		public NotificationListViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IAppState appState = null, ILogsFileService logsFileService = null) :
			base(tracker, navigationService)
		{
			_apiService = Resolve<IApiService>(apiService);
			_logsFileService = Resolve<ILogsFileService>(logsFileService);
			_appState = Resolve<IAppState>(appState);

			Appearing = ReactiveCommand.Create(() =>
			{
				// Clears the shared app state by setting it to null each time the page appears.
				_appState.SetState(null);
			});

			NotificationDetail = ReactiveCommand.CreateFromTask<LiteNotification>(async (p) =>
			{
				// Resetting the selection lets the same notification be chosen again, because
				// SelectedNotification then changes and the pipeline below fires once more.
				SelectedNotification = null;
				await Navigate($"notificationdetail", new Dictionary<string, object>() { { "item", p }, { "title", p.Title } });

			});

			// The null filter keeps the reset above from invoking NotificationDetail with no item.
			this.WhenAnyValue(vm => vm.SelectedNotification)
				.Where(p => p != null)
				.InvokeCommand(NotificationDetail);

			LoadItemsCommand = ReactiveCommand.CreateFromTask(async _ =>
			{
				await Items.LoadMoreAsync(false).ConfigureAwait(false);
				return true;
			});

			// IsLoading follows whether LoadItemsCommand is running, and reads false before its
			// first execution.
			LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);

			LoadItemsCommand.ThrownExceptions.Subscribe(async ex =>
			{
				await HandleException(ex, false, true, false, false);
			});

			LoadItemsCommand.Subscribe(loaded =>
			{
				// Set after any successful load, and never reset here.
				Initialized = true;
			});

			Items = new InfiniteScrollCollection<LiteNotification>
			{
				OnLoadMore = async () =>
				{
					Exception exception = null;
					PagedList<LiteNotification> items = null;
					try
					{
						// The offset is the number of items already held, so each call asks for
						// the page that follows those shown.
						items = await _apiService.SearchNotificationsAsync(SearchQuery, pageSize, Items.Count);
						if (items != null)
						{
							total = items.TotalResults;
							HasData = items.TotalResults > 0;
						}
						// The empty-state text depends on whether a search query is present.
						EmptyStateLabelText = string.IsNullOrEmpty(SearchQuery) ? Strings.there_are_no_current_notifications_try_again_later : Strings.there_are_no_notifications_that_match_your_search;
					}
					catch (Exception e)
					{
						exception = e;
					}

					// On failure, HasData reflects only the items already loaded, the error goes
					// to HandleException, and null is returned as the page.
					if (exception != null)
					{
						HasData = Items != null && Items.Count > 0;
						await HandleException(exception, false, true, false, true);
						return null;
					}

					return items?.Items;
				},
				OnCanLoadMore = () => total > Items.Count
			};

			CreateNotification = ReactiveCommand.CreateFromTask(async () =>
			{
				WriteLogs($"CreateNotification called");
				await Navigate("notificationedit", new Dictionary<string, object>() { { "create", true } });
			});

			Refresh = ReactiveCommand.CreateFromTask(async () =>
			{
				// Resetting total and clearing Items makes the reload start again at offset zero.
				total = 0;
				Items.Clear();
				await Items.LoadMoreAsync(true);
				// Clearing the flag ends the refresh indicator and lets the message handler below
				// trigger a refresh again.
				IsRefreshing = false;
			});

			// Search can execute only while SearchQuery is non-null and Search is not already
			// running, so overlapping searches are refused. An empty string still counts as a
			// query.
			var canSearch = this.WhenAnyValue(vm => vm.SearchQuery).Select(searchQuery => searchQuery != null).DistinctUntilChanged().CombineLatest(this.WhenAnyObservable(x => x.Search.IsExecuting).DistinctUntilChanged(), (hasSearchQuery, isExecuting) => hasSearchQuery && !isExecuting)
				.DistinctUntilChanged();

			Search = ReactiveCommand.CreateFromTask<string>(
				async searchQuery =>
				{

					total = 0;
					Items.Clear();
					await Items.LoadMoreAsync(true);

				},
				canSearch);

			// Emits only after 0.4 s with no further change and then moves to the main thread.
			// Typing "abc" quickly runs one search, for "abc".
			this.WhenAnyValue(x => x.SearchQuery)
				.Throttle(TimeSpan.FromSeconds(0.4), TaskPoolScheduler.Default)
				.Do(x => {
				})
				.ObserveOn(RxApp.MainThreadScheduler)
				.InvokeCommand(Search);

			// Any BaseNotificationViewModel can post this message. The refresh is skipped while
			// one is marked in progress, and Subscribe() is what actually starts the command.
			MessagingCenter.Subscribe<BaseNotificationViewModel>(this, "RefreshNotifications", (source) =>
			{
				if (!IsRefreshing)
				{
					Refresh.Execute().Subscribe();
				}
			});

		}

		public void WriteLogs(string message)
		{
			_logsFileService.WriteLogs($"==== {nameof(NotificationListViewModel)} ", message);
		}

		ReactiveCommand<string, Unit> _search;
		public ReactiveCommand<string, Unit> Search
		{
			get { return _search; }
			private set { this.RaiseAndSetIfChanged(ref _search, value); }
		}

		bool _Initialized;
		public bool Initialized
		{
			get { return _Initialized; }
			set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
		}
		
		bool _HasData;
		public bool HasData
		{
			get { return _HasData; }
			set { this.RaiseAndSetIfChanged(ref _HasData, value); }
		}

		bool _IsRefreshing;
		public bool IsRefreshing
		{
			get { return _IsRefreshing; }
			set { this.RaiseAndSetIfChanged(ref _IsRefreshing, value); }
		}

		InfiniteScrollCollection<LiteNotification> _Items;
		public InfiniteScrollCollection<LiteNotification> Items
		{
			get { return _Items; }
			set { this.RaiseAndSetIfChanged(ref _Items, value); }
		}

		LiteNotification _SelectedNotification;
		public LiteNotification SelectedNotification
		{
			get { return _SelectedNotification; }
			set { this.RaiseAndSetIfChanged(ref _SelectedNotification, value); }
		}

		bool _IsWorking;
		public bool IsWorking
		{
			get { return _IsWorking; }
			set { this.RaiseAndSetIfChanged(ref _IsWorking, value); }
		}

		string _SearchQuery;
		public string SearchQuery
		{
			get { return _SearchQuery; }
			set { this.RaiseAndSetIfChanged(ref _SearchQuery, value); }
		}

		string _EmptyStateLabelText;
		public string EmptyStateLabelText
		{
			get { return _EmptyStateLabelText; }
			set { this.RaiseAndSetIfChanged(ref _EmptyStateLabelText, value); }
		}

	}
}
