/*
 * Lets the user pick individuals or groups and writes the picks into an
 * EditRecipientsInListViewModel passed in the navigation parameters under "edit". Initialize must
 * run before any load: it copies the current picks into ObservableList, creates an empty FullList
 * and uses the edit model's Type to choose between the user search and the group search. Items
 * fetches results from the API in pages of pageSize, restores each recipient's Selected flag from
 * earlier picks, and adds recipients not seen before to FullList. Changes to SearchQuery are
 * throttled into the Search command, which clears Items and reloads them. RecipientSelected
 * toggles one recipient and rebuilds the edit model's set, and Done sorts the set, saves it and
 * closes the page.
 */
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.XamForms;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Extended;

namespace Alrerel.Recipients
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class AddNewRecipientsViewModel : BaseViewModel
    {
        /// <summary>
        /// Returns null when there is no "edit" parameter, yet Done, Initialize and
        /// RecipientSelected read it directly, so the page must be opened with that parameter.
        /// </summary>
        public EditRecipientsInListViewModel EditRecipients => NavigationParameters?.ContainsKey("edit") ?? false
                                                                   ? (EditRecipientsInListViewModel)
                                                                   NavigationParameters["edit"]
                                                                   : null;

        // For communicating with the server
        private readonly IApiService _apiService;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Number of recipients requested per call; the offset sent with each call is the number of
        /// items already loaded.
        /// </summary>
        private readonly int pageSize = 25;

        /// <summary>
        /// Holds TotalResults from the last response; OnCanLoadMore allows more loads only while it
        /// is above Items.Count, so setting it to 0 before clearing blocks further loads until a
        /// new page arrives.
        /// </summary>
        private int total;

        [Reactive]
        public ReactiveCommand<Unit, Unit> Done { get; private set; }

        [Reactive]
        public ReactiveCommand<Unit, Unit> Refresh { get; set; }

        [Reactive]
        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        [Reactive]
        public ReactiveCommand<string, Unit> RecipientInfoCommand { get; set; }

        [Reactive]
        public ReactiveCommand<string, Unit> Search { get; private set; }

        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }

        bool _Initialized;

        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => this.RaiseAndSetIfChanged(ref _IsRefreshing, value);
        }

        bool _IsRefreshing;

        public bool HasData
        {
            get => _HasData;
            set => this.RaiseAndSetIfChanged(ref _HasData, value);
        }

        bool _HasData;

        public bool ChangedList
        {
            get => _ChangedList;
            set => this.RaiseAndSetIfChanged(ref _ChangedList, value);
        }

        bool _ChangedList;

        public bool IsUser
        {
            get => _IsUser;
            set => this.RaiseAndSetIfChanged(ref _IsUser, value);
        }

        bool _IsUser;

        public InfiniteScrollCollection<Recipient> Items
        {
            get => _Items;
            set => this.RaiseAndSetIfChanged(ref _Items, value);
        }

        InfiniteScrollCollection<Recipient> _Items;

        public ObservableCollection<Recipient> ObservableList
        {
            get => _ObservableList;
            set => this.RaiseAndSetIfChanged(ref _ObservableList, value);
        }

        ObservableCollection<Recipient> _ObservableList;

        public ObservableCollection<Recipient> FullList
        {
            get => _FullList;
            set => this.RaiseAndSetIfChanged(ref _FullList, value);
        }

        ObservableCollection<Recipient> _FullList;

        public bool IsWorking
        {
            get => _IsWorking;
            set => this.RaiseAndSetIfChanged(ref _IsWorking, value);
        }

        bool _IsWorking;

        public string SearchQuery
        {
            get => _SearchQuery;
            set => this.RaiseAndSetIfChanged(ref _SearchQuery, value);
        }

        string _SearchQuery;

        public string EmptyStateLabelText
        {
            get => _EmptyStateLabelText;
            set => this.RaiseAndSetIfChanged(ref _EmptyStateLabelText, value);
        }

        string _EmptyStateLabelText;

        public AddNewRecipientsViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null,
            IApiService apiService = null,
            IUserDialogs userDialogs = null
        ) : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);

            Initialized = false;

            // Rebuilds the shared set from its recipients ordered by Name, runs the edit model's
            // Save, then pops the page.
            Done = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    EditRecipients.List = new HashSet<Recipient>(EditRecipients.List.OrderBy(x => x.Name));

                    await EditRecipients.Save.Execute();

                    await NavigatePop(true, true);
                }
            );

            // Returns true when a load completes; the subscription below writes that into
            // Initialized, which switches the list OnLoadMore uses to restore selections.
            LoadItemsCommand = ReactiveCommand.CreateFromTask(
                async _ =>
                {
                    await Items.LoadMoreAsync().ConfigureAwait(false);
                    return true;
                }
            );

            // StartWith(false) gives IsLoading a value before the first execution.
            LoadItemsCommand
                .IsExecuting
                .StartWith(false)
                .ToProperty(this, x => x.IsLoading, out _isLoading);

            // Load errors go to HandleException, so they do not end the command's pipeline.
            LoadItemsCommand
                .ThrownExceptions
                .Subscribe(async ex => await HandleException(ex, false));

            LoadItemsCommand
                .Subscribe(loaded => Initialized = loaded);

            Items = new InfiniteScrollCollection<Recipient>
            {
                OnLoadMore = async () =>
                             {
                                 var lastPage = Items.Count / pageSize;

                                 Exception exception = null;
                                 PagedList<Recipient> items = null;

                                 try
                                 {
                                     // Pages by offset: with 25 items already loaded, this asks
                                     // for 25 more starting at offset 25.
                                     items = IsUser
                                                ? await _apiService.SearchIndividualsAsync(
                                                      SearchQuery,
                                                      pageSize,
                                                      Items.Count
                                                  )
                                                : await _apiService.SearchGroupsAsync(
                                                      SearchQuery,
                                                      pageSize,
                                                      Items.Count
                                                  );
                                 }
                                 catch (Exception ex)
                                 {
                                     exception = ex;
                                 }

                                 // On failure HasData is set to true so the empty state does not
                                 // appear, and null is returned for this load.
                                 if (exception != null)
                                 {
                                     HasData = true;
                                     await HandleException(exception, false, true, false, true);
                                     return null;
                                 }

                                 // The empty-state text depends on whether a query was typed.
                                 HasData = items.TotalResults > 0;

                                 EmptyStateLabelText = string.IsNullOrEmpty(SearchQuery)
                                                           ? Strings.there_are_no_current_recipients_try_again_later
                                                           : Strings.there_are_no_recipients_that_match_your_search;

                                 // Copies Selected from the picks made at Initialize onto incoming
                                 // recipients and adds recipients not seen before to FullList, so
                                 // later toggles have a record to update.
                                 foreach (var recipient in items.Items)
                                 {
                                     if (ObservableList.Any(x => x.Id == recipient.Id))
                                     {
                                         recipient.Selected
                                             = ObservableList.SingleOrDefault(x => x.Id == recipient.Id)?.Selected
                                            ?? false;
                                     }

                                     if (!FullList.Any(x => x.Id == recipient.Id))
                                     {
                                         FullList.Add(recipient);
                                     }
                                 }

                                 // Before the first load completes, Initialized is false and the
                                 // original picks decide Selected. After that, FullList holds the
                                 // toggles from RecipientSelected, so a recipient toggled earlier
                                 // keeps its state when a search or refresh brings it back.
                                 foreach (var recipient in Initialized ? FullList : ObservableList)
                                 {
                                     if (items.Items.Any(x => x.Id == recipient.Id))
                                     {
                                         items.Items.Single(x => x.Id == recipient.Id).Selected = recipient.Selected;
                                     }
                                 }

                                 total = items.TotalResults;

                                 return items.Items;
                             },
                OnCanLoadMore = () => total > Items.Count
            };

            // Sets total to 0 and clears the list before reloading, so the reload starts again at
            // offset 0.
            Refresh = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    total = 0;
                    Items.Clear();
                    await Items.LoadMoreAsync();
                }
            );

            // Search is enabled only when SearchQuery is not null and no search is running, so the
            // initial null query does not start a search.
            var canSearch = this.WhenAnyValue(vm => vm.SearchQuery)
                .Select(searchQuery => searchQuery != null)
                .DistinctUntilChanged()
                .CombineLatest(
                    this.WhenAnyObservable(x => x.Search.IsExecuting)
                        .DistinctUntilChanged(),
                    (hasSearchQuery, isExecuting) => hasSearchQuery && !isExecuting
                )
                .DistinctUntilChanged();

            // Ignores its argument and searches with the current SearchQuery, starting again from
            // offset 0.
            Search = ReactiveCommand.CreateFromTask<string>(
                async searchQuery =>
                {
                    total = 0;
                    Items.Clear();
                    await Items.LoadMoreAsync(true);
                },
                canSearch
            );
            // Raises a change notification for Search, which is assigned after canSearch is built,
            // so the WhenAnyObservable on Search.IsExecuting sees the command.
            this.RaisePropertyChanged(nameof(Search));

            // Waits for 0.4 s without changes before searching: typing "a" and then "ab" quickly
            // leads to one search for "ab". InvokeCommand skips values while canSearch is false.
            this.WhenAnyValue(x => x.SearchQuery)
                .Throttle(TimeSpan.FromSeconds(0.4), TaskPoolScheduler.Default)
                .Do(x => { })
                .ObserveOn(RxApp.MainThreadScheduler)
                .InvokeCommand(Search);

            // Finds the recipient by id among the loaded Items (null if it is not loaded). It
            // opens the detail page for individuals and the group-members page for groups, passing
            // the recipient under "item".
            RecipientInfoCommand = ReactiveCommand.CreateFromTask<string>(
                async id =>
                {
                    var recipient = Items.SingleOrDefault(x => x.Id == id);

                    if (IsUser)
                    {
                        await Navigate(
                            "recipientdetail",
                            new Dictionary<string, object> { { "item", recipient } }
                        );
                    }
                    else
                    {
                        await Navigate(
                            "recipientsingroup",
                            new Dictionary<string, object> { { "item", recipient } }
                        );
                    }
                }
            );
        }

        public override Task Initialize()
        {
            // Copies the picks that were passed in, so OnLoadMore can restore them before the
            // first load completes.
            ObservableList = new ObservableCollection<Recipient>(EditRecipients.List);
            FullList = new ObservableCollection<Recipient>();
            // Decides whether the individual search or the group search is used and sets the
            // matching title.
            IsUser = EditRecipients.Type == RecipientType.User;
            Title = IsUser
                        ? Strings.add_individuals
                        : Strings.add_groups;
            ChangedList = false;
            return base.Initialize();
        }

        public void RecipientSelected(string id)
        {
            // Single throws if the id is missing or appears more than once in Items.
            Items.Single(x => x.Id == id).Selected = !Items.Single(x => x.Id == id).Selected;

            // Records the toggle in FullList, which survives the clearing done by Search and
            // Refresh.
            FullList.Single(x => x.Id == id).Selected = Items.Single(x => x.Id == id).Selected;

            var list = EditRecipients.List;

            // Rebuilds the shared set from every selected recipient that has been loaded so far.
            EditRecipients.List = new HashSet<Recipient>(FullList.Where(x => x.Selected).Select(x => x).ToList());

            // Adds back earlier picks that were never loaded on this screen. For example, with
            // picks A and B, where A was loaded and kept and C was loaded and selected but B never
            // appeared, the result is {A, C, B}. A loaded pick that the user deselects is dropped.
            foreach (var edit in list)
            {
                if (!FullList.Any(x => x.Id == edit.Id))
                {
                    EditRecipients.List.Add(edit);
                }
            }

            ChangedList = true;
        }
    }
}
