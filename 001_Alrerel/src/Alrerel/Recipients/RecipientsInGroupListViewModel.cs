/*
 * Shows the members of one recipient group; the group arrives as the "item" navigation parameter
 * and its name becomes the page title. LoadGroupMembers fetches members through the API service,
 * trying the V2 call by name first and falling back to the call taking the recipient when that
 * returns nothing, then stores them in GroupMembers. Its execution state drives IsLoading and its
 * boolean result sets Initialized. RecipientInfoCommand opens the detail page for a member chosen
 * by Id.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;

namespace Alrerel.Recipients
{
    public class RecipientsInGroupListViewModel : BaseViewModel
    {
        private IApiService _apiService;
        private List<Recipient> _GroupMembers;
        private bool _Initialized;

        /// <summary>
        /// The tracker and navigation service fall back to the Splat locator when they are not
        /// supplied.
        /// </summary>
        public RecipientsInGroupListViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null,
            Acr.UserDialogs.IUserDialogs userDialogs = null,
            IApiService apiService = null
        ) : base(
            tracker ?? Splat.Locator.Current.GetService<ITracker>(),
            navigationService ?? Splat.Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve(apiService);
            Initialized = false;

            // Returns false after reporting an exception from either call, which keeps Initialized
            // false; it returns true otherwise, even when the fallback also yields an empty or
            // null list.
            LoadGroupMembers = ReactiveCommand.CreateFromTask(async () => {
                Exception exception = null;
                try
                {
                    var response = await _apiService.GetGroupRecipientsAsyncV2(Recipient.Name);

                    if (response == null || response.Count == 0)
                    {
                        response = await _apiService.GetGroupRecipientsAsync(Recipient);
                    }

                    GroupMembers = response;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (exception != null)
                {
                    await HandleException(exception, false, true, false, true);
                    return false;
                }

                return true;
            });

            // StartWith(false) and the initial value keep IsLoading false until the first run
            // begins.
            LoadGroupMembers
                .IsExecuting
                .StartWith(false)
                .ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);

            LoadGroupMembers.ThrownExceptions.Subscribe(async ex => await HandleException(ex, false, true, false, false));

            LoadGroupMembers.Subscribe(loaded =>
            {
                Initialized = loaded;
            });

            RecipientInfoCommand = ReactiveCommand.CreateFromTask(async (string id) =>
            {
                // If no loaded member has that Id, Find gives null and null is passed to the
                // detail page as the item.
                var item = GroupMembers.Find(x => x.Id == id);

                await Navigate("recipientdetail", new Dictionary<string, object> { { "item", item } });
            });
        }

        public override Task Initialize()
        {
            Title = Recipient.Name;

            return base.Initialize();
        }

        /// <summary>
        /// Null when there are no navigation parameters or no "item" key; otherwise the parameter
        /// cast to Recipient, which Initialize reads for the title.
        /// </summary>
        public Recipient Recipient
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("item") ?? false))
                {
                    return null;
                }

                return (Recipient)NavigationParameters["item"];
            }
        }

        public ReactiveCommand<Unit, bool> LoadGroupMembers { get; private set; }

        public ReactiveCommand<string, Unit> RecipientInfoCommand { get; private set; }

        public List<Recipient> GroupMembers
        {
            get => _GroupMembers;
            set => this.RaiseAndSetIfChanged(ref _GroupMembers, value);
        }

        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }
    }
}
