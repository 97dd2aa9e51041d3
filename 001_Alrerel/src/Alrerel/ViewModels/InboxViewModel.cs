/*
 * Loads the recipient's notifications from the API after renewing the token, groups them by each
 * item's Grouping key and exposes the groups, selection and loading flags for binding.
 * RegisterObservables builds all three commands, so it must run before they are used, including by
 * the message handler set up in the constructor. The first load goes through LoadItemsCommand, and
 * later reloads go through RefreshCommand. Both paths end in GroupNotificaitons, which formats
 * each item's sent time and resets the collection. Picking an item runs ShowNotification, which
 * navigates and clears the selection.
 */
using Alrerel.Core;
using Alrerel.Helpers;
using Alrerel.Interfaces;
using Alrerel.Models;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Command = Alrerel.Core.Command;

namespace Alrerel.ViewModels
{
    public class InboxViewModel : BaseViewModel, IEnableLogger
    {
        IApiService _apiService;
        private readonly ITokenHandler _tokenHandler;

        private Command _RefreshCommand;
        private ObservableCollectionFast<Grouping<string, LiteRecipientNotification>> _GroupedNotifications;
        private LiteRecipientNotification _SelectedItem;
        private bool _HasData;
        private bool _Initialized;
        private bool _IsRefreshing;

        public InboxViewModel(ITracker tracker, INavigationService navigationService, IApiService apiService, ITokenHandler tokenHandler) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _tokenHandler = tokenHandler;
            // HasData starts true and is only recomputed after grouping, so the view does not
            // report an empty inbox before the first load finishes.
            HasData = true;
            GroupedNotifications = new ObservableCollectionFast<Grouping<string, LiteRecipientNotification>>();

            // A "RefreshNotifications" message reloads unless a refresh is already under way.
            // Passing false rather than null makes it a silent reload with no refreshing
            // indicator.
            MessagingCenter.Subscribe<Notifications.BaseNotificationViewModel>(this, "RefreshNotifications", (sender) =>
            {
                if (!IsRefreshing)
                    RefreshCommand.Execute(false);
            });
        }

        public override void RegisterObservables()
        {
            LoadItemsCommand = ReactiveCommand.CreateFromTask(async (_) =>
            {
                return await GetNotifications().ConfigureAwait(false);
            });

            // IsLoading mirrors IsExecuting. StartWith(false) gives the property a value before
            // the command first runs.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, false, true, false, false));

            RefreshCommand = new Command(async p =>
            {
                Exception exception = null;
                try
                {
                    // Only a null parameter, as from a pull-to-refresh binding, shows the
                    // indicator. GroupNotificaitons sets it back to false.
                    IsRefreshing = p == null;

                    List<LiteRecipientNotification> items = await GetNotifications().ConfigureAwait(false);
                    // Grouping replaces a bound collection, so it is marshalled onto the main
                    // thread scheduler.
                    await Observable.Start(() =>
                    {
                        GroupNotificaitons(items);
                    }, RxApp.MainThreadScheduler);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (exception != null)
                    await HandleException(exception, false, true, false, true);
            });

            LoadItemsCommand.Subscribe(list =>
            {
                GroupNotificaitons(list);
                Initialized = true;
            });

            ShowNotification = ReactiveCommand.CreateFromTask(
                async (LiteRecipientNotification p) =>
                {
                    // Clearing the selection lets the same item be tapped again. WhenAnyValue only
                    // fires on a change, and the null it sees here is filtered out below.
                    SelectedItem = null;
                    await Navigate("recipientnotification", new Dictionary<string, object>
                    {
                        {"item", p },
                        {"id", p.Id },
                        {"recipientId", p.RecipientId }
                    });

                    _tracker.TrackEvent("Tap View Notification", new Dictionary<string, string>
                    {
                        {"id", p.Id},
                        {"recipientId", p.RecipientId}
                    });
                });

            ShowNotification.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true, true, false, false));

            // Each non-null selection is passed to ShowNotification as its argument.
            this.WhenAnyValue(vm => vm.SelectedItem).Where(p => p != null).InvokeCommand(ShowNotification);
        }

        /// <summary>
        /// Token renewal sits outside the try, so its failures reach the caller's error handling.
        /// API failures are tracked and handled here, and the method then returns null instead of
        /// throwing.
        /// </summary>
        public async Task<List<LiteRecipientNotification>> GetNotifications()
        {
            List<LiteRecipientNotification> result = null;
            Exception exception = null;
            await _tokenHandler.RenewToken();
            try
            {
                result = await _apiService.GetRecipientNotificationsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception != null)
            {
                _tracker.TrackException(exception, "API Get Notifications - Failed");
                await HandleException(exception, false, true, false, true);
            }
            return result;
        }

        private void GroupNotificaitons(List<LiteRecipientNotification> listToGroup)
        {
            IsRefreshing = false;

            // A null list yields a null result and is not grouped.
            var result = listToGroup?.ToGrouping(item => item.Grouping, item =>
            {
                // The span counts whole calendar days between today and the sent date. For
                // example, a notification from yesterday (1 day) shows its local time, one from 3
                // days ago shows the weekday name, and one from 10 days ago shows the short date.
                // A future date gives a negative span and falls into the time case.
                var span = DateTime.Today.Subtract(item.SentOn.Date);

                if (span.Days <= 1)
                    item.SendOnFormatted = item.SentOn.ToLocalTime().ToString("t");

                if (span.Days > 1 && span.Days < 7)
                    item.SendOnFormatted = item.SentOn.ToString("dddd");

                if (span.Days >= 7)
                    item.SendOnFormatted = item.SentOn.ToString("d");

                return item;
            });

            GroupedNotifications.Reset(result);

            // HasData turns false when no groups remain, which lets the view show its empty state.
            HasData = GroupedNotifications?.Count > 0;
        }

        public Command RefreshCommand
        {
            get { return _RefreshCommand; }
            set { this.RaiseAndSetIfChanged(ref _RefreshCommand, value); }
        }

        public ObservableCollectionFast<Grouping<string, LiteRecipientNotification>> GroupedNotifications
        {
            get { return _GroupedNotifications; }
            set { this.RaiseAndSetIfChanged(ref _GroupedNotifications, value); }
        }

        public LiteRecipientNotification SelectedItem
        {
            get { return _SelectedItem; }
            set { this.RaiseAndSetIfChanged(ref _SelectedItem, value); }
        }

        public bool HasData
        {
            get { return _HasData; }
            set { this.RaiseAndSetIfChanged(ref _HasData, value); }
        }

        public bool Initialized
        {
            get { return _Initialized; }
            set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
        }

        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { this.RaiseAndSetIfChanged(ref _IsRefreshing, value); }
        }

        public ReactiveCommand<Unit, List<LiteRecipientNotification>> LoadItemsCommand { get; private set; }
        public ReactiveCommand<LiteRecipientNotification, Unit> ShowNotification { get; set; }
    }
}
