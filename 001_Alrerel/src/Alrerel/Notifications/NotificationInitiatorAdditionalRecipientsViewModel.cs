/*
 * Drives a screen for choosing extra recipients for a notification initiation that arrives as the
 * "item" navigation parameter. Recipients come from that initiation's RECIPIENTS placeholder, or
 * from an API search when SearchQuery has text. They load through an InfiniteScrollCollection
 * whose load callback merges each page into FullList. FullList keeps selection state across
 * searches, and SendNotification writes it back into the placeholder before navigating on.
 * Initialize must run before any load, because the load callback reads FullList, which is created
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.Services;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Extended;

using System.Collections.ObjectModel;
using System.Reactive.Linq;

namespace Alrerel.Notifications
{

    public class NotificationInitiatorAdditionalRecipientsViewModel : BaseViewModel
    {
        IApiService _apiService;

        /// <summary>
        /// Any service not passed in is resolved from the Splat locator, so tests can inject fakes
        /// while the app uses registered instances.
        /// </summary>
        public NotificationInitiatorAdditionalRecipientsViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null) : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            Initialized = false;

            _apiService = apiService ?? Locator.Current.GetService<IApiService>();

            // The command's true result flows into Initialized through the subscription below, so
            // Initialized only becomes true after a load completes without throwing.
            LoadRecipientsCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                await Recipients.LoadMoreAsync(false).ConfigureAwait(false);

                return true;
            });
            // SingleOrDefault returns null for an unknown id, and that null is still passed on as
            // the "item" parameter.
            RecipientInfoCommand = ReactiveCommand.CreateFromTask<string>(async id =>
            {
                var item = Recipients.SingleOrDefault(x => x.Id == id);

                await Navigate("recipientdetail", new Dictionary<string, object> { { "item", item } });
            });

            LoadRecipientsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);

            LoadRecipientsCommand
                .ThrownExceptions
                .Subscribe(async (ex) => { await HandleException(ex); });
            LoadRecipientsCommand
                .Subscribe((loaded) =>
                {
                    Initialized = loaded;
                });

            // Load callback: fetches recipients, records the total for paging and merges results
            // into FullList, returning the items to append to Recipients.
            Recipients = new InfiniteScrollCollection<Recipient>
            {
                OnLoadMore = async () =>
                {
                    Exception responseException = null;
                    PagedList<Recipient> items = null;

                    try
                    {
                        items = await GetRecipients();
                    }
                    catch (Exception ex)
                    {
                        responseException = ex;
                    }

                    // On failure HasData is set true first, and HandleException may then reset it
                    // to false for a 404. Returning null appends nothing.
                    if (responseException != null)
                    {
                        HasData = true;

                        await HandleException(responseException);

                        return null;
                    }

                    HasData = items.TotalResults > 0;

                    EmptyStateLabelText = string.IsNullOrEmpty(SearchQuery) ? Strings.there_are_no_current_recipients_try_again_later : Strings.there_are_no_recipients_that_match_your_search;

                    // A recipient already in FullList takes its Selected flag from there, so a
                    // choice made before a search survives. For example, if id "7" was selected
                    // and a new search returns a fresh "7", the fresh one shows as selected. New
                    // ids are added, so FullList only grows until Initialize runs again.
                    foreach (Recipient recipient in items.Items)
                    {
                        if (FullList.Any(x => x.Id == recipient.Id))
                        {
                            recipient.Selected = FullList.SingleOrDefault(x => x.Id == recipient.Id)?.Selected ?? false;
                        }
                        else
                        {
                            FullList.Add(recipient);

                        }
                    }

                    // GetRecipients reports the whole list as TotalResults. If 5 items load, total
                    // is 5 and Recipients.Count becomes 5, so OnCanLoadMore (5 > 5) is false and
                    // no second page is requested.
                    total = items.TotalResults;

                    return items.Items;
                },
                OnCanLoadMore = () => total > Recipients.Count
            };

            // The id argument is not used. The whole FullList, selected or not, is copied into the
            // RECIPIENTS placeholder. If there is no such placeholder, the initiation is forwarded
            // unchanged.
            SendNotification = ReactiveCommand.CreateFromTask<string>(async (id) =>
            {
                NotificationPlaceHolder placeHolder = NotificationInitiation.PlaceHolders.FirstOrDefault(p => p.Type == PlaceHolderType.RECIPIENTS);
                if (placeHolder != null)
                {
                    placeHolder.AdditionalRecipients = FullList.ToList();
                }

                await Navigate("notificationinitiatorcomfirmation", new Dictionary<string, object> { { "item", NotificationInitiation } });
            });

            Close = ReactiveCommand.CreateFromTask(async _ =>
            {
                await NavigatePop(true, true, false);
            });

        
            // Clearing Recipients and zeroing total discards the previous result set before
            // reloading, so results from the old query are not kept.
            Func<string, Task> search = async (searchQuery) =>
            {
                total = 0;
                Recipients.Clear();

                await Recipients.LoadMoreAsync(true);
            };

            var query = this.WhenAnyValue(vm => vm.SearchQuery).Select(searchQuery => searchQuery != null).DistinctUntilChanged();
            // Search can run only while SearchQuery is non-null and no search is executing. An
            // empty string still counts, and then it reloads the unfiltered placeholder list.
            this.Search = ReactiveCommand.CreateFromTask(search, query.CombineLatest<bool, bool, bool>(this.WhenAnyObservable(x => x.Search.IsExecuting).DistinctUntilChanged(), (hasSearchQuery, isExecuting) => hasSearchQuery && !isExecuting).DistinctUntilChanged());

            // Typing is throttled to one second of quiet on the task pool, then marshalled to the
            // main thread. InvokeCommand skips the call when Search cannot execute, for example
            // while SearchQuery is still null.
            this.WhenAnyValue(x => x.SearchQuery)
                .Throttle(TimeSpan.FromSeconds(1), TaskPoolScheduler.Default)
                .Do(x =>
                {

                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(Search);
        }

        /// <summary>
        /// Read lazily from the navigation parameters and cached once found. It stays null until
        /// parameters with an "item" key exist, so callers that dereference it need navigation to
        /// have happened.
        /// </summary>
        public Models.NotificationInitiationDetails NotificationInitiation
        {
            get
            {
                if (notificationInitiation == null)
                {
                    if (NavigationParameters != null && NavigationParameters.ContainsKey("item"))
                    {
                        notificationInitiation = (Models.NotificationInitiationDetails)NavigationParameters["item"];
                    }

                }

                return notificationInitiation;
            }
        }

        public override Task Initialize()
        {
            FullList = new ObservableCollection<Models.Recipient>();

            return base.Initialize();
        }

        /// <summary>
        /// The same id is toggled in Recipients and mirrored into FullList, because after a search
        /// the two can hold different instances. Single throws if the id is missing from either
        /// collection or appears more than once.
        /// </summary>
        public void RecipientSelected(string id)
        {
            Recipients.Single(x => x.Id == id).Selected = !Recipients.Single(x => x.Id == id).Selected;

            FullList.Single(x => x.Id == id).Selected = Recipients.Single(x => x.Id == id).Selected;
        }

        ReactiveCommand<string, Unit> _search;
        public ReactiveCommand<string, Unit> Search
        {
            get { return _search; }
            private set { this.RaiseAndSetIfChanged(ref _search, value); }
        }

        public ReactiveCommand<string, Unit> SendNotification { get; set; }
        public ReactiveCommand<Unit, Unit> Close { get; set; }

        List<Recipient> additionalRecipients;
        /// <summary>
        /// Cached from the RECIPIENTS placeholder on first non-null read. Later changes to the
        /// placeholder's list reference, such as the one made by SendNotification, are not seen
        /// here.
        /// </summary>
        List<Recipient> AdditionalRecipients
        {
            get
            {
                if (additionalRecipients == null)
                {
                    if (NotificationInitiation != null)
                    {
                        additionalRecipients = NotificationInitiation.PlaceHolders.FirstOrDefault(p => p.Type == PlaceHolderType.RECIPIENTS)?.AdditionalRecipients;
                    }
                }

                return additionalRecipients;
            }
        }


        /// <summary>
        /// With a query, the API is called with the lower-cased text and SearchType as an int, and
        /// the first placeholder of the response supplies the items. Without one, the initiation's
        /// own list is returned as-is. If neither yields data, an empty PagedList is returned.
        /// </summary>
        async Task<PagedList<Recipient>> GetRecipients()
        {
            PagedList<Recipient> recipients = new PagedList<Recipient>();

            if (SearchQuery.HasValue())
            {
               var notificationInitiation = await _apiService.SearchInitiationAdditionalRecipients(NotificationInitiation.Id, SearchQuery.ToLower(), (int)SearchType);

                if(notificationInitiation != null)
                {
                    recipients.Items = notificationInitiation.PlaceHolders.FirstOrDefault()?.AdditionalRecipients;
                    recipients.TotalResults = recipients.Items.Count;
                }
            }
            else
            {
                if (AdditionalRecipients != null)
                {
                    recipients.Items = AdditionalRecipients;
                    recipients.TotalResults = recipients.Items.Count;
                }                
            }

            return recipients;
        }

        /// <summary>
        /// A 404 from the API is treated as an empty result rather than an error: HasData is
        /// cleared and the empty-state text is chosen by whether a query is set. Every other
        /// exception, and any non-API exception, goes to the base handler with the same flags.
        /// </summary>
        public async Task HandleException(Exception ex, bool showAlert = false, bool handleUnauthorized = true, bool bypass = false, bool unauthorizedException = false)
        {
            if (ex is ApiException)
            {
                switch ((ex as ApiException).StatusCode)
                {
                    case HttpStatusCode.NotFound:
                        HasData = false;
                        EmptyStateLabelText = string.IsNullOrEmpty(SearchQuery) ? Strings.there_are_no_current_recipients_try_again_later : Strings.there_are_no_recipients_that_match_your_search;

                        break;
                    default:
                        await base.HandleException(ex, showAlert, handleUnauthorized, bypass, unauthorizedException);
                        break;
                }
            }
            else
            {
                await base.HandleException(ex, showAlert, handleUnauthorized, bypass, unauthorizedException);
            }
        }

        bool _HasData;
        public bool HasData
        {
            get
            {
                return _HasData;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _HasData, value);
            }
        }

        InfiniteScrollCollection<Recipient> _Recipients;
        public InfiniteScrollCollection<Recipient> Recipients
        {
            get
            {
                return _Recipients;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Recipients, value);
            }
        }

        bool _IsWorking;
        public bool IsWorking
        {
            get
            {
                return _IsWorking;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsWorking, value);
            }
        }

        bool _Initialized;
        public bool Initialized
        {
            get
            {
                return _Initialized;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Initialized, value);
            }
        }

        NotificationInitiationDetails notificationInitiation;
        /// <summary>
        /// Total result count of the current list. OnCanLoadMore compares it with Recipients.Count,
        /// and search resets it to 0.
        /// </summary>
        int total;


        public ReactiveCommand<Unit, bool> LoadRecipientsCommand { get; set; }

        public ReactiveCommand<string, Unit> RecipientInfoCommand { get; set; }

        /// <summary>
        /// Holds every recipient seen since Initialize, with selection state. It is what
        /// SendNotification submits.
        /// </summary>
        ObservableCollection<Recipient> _FullList;
        public ObservableCollection<Recipient> FullList
        {
            get
            {
                return _FullList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _FullList, value);
            }
        }

        string _SearchQuery;
        public string SearchQuery
        {
            get
            {
                return _SearchQuery;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchQuery, value);
            }
        }

        string _EmptyStateLabelText;
        public string EmptyStateLabelText
        {
            get
            {
                return _EmptyStateLabelText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _EmptyStateLabelText, value);
            }
        }

        SearchField _SearchType;
        /// <summary>
        /// Sent to the search API cast to int, so the enum's numeric values must match what the
        /// service expects.
        /// </summary>
        public SearchField SearchType
        {
            get
            {
                return _SearchType;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchType, value);
            }
        }
    }
}
