/*
 * Tracks whether a notification's extended options have loaded. Running LoadItemsCommand yields
 * true at once; the command's subscription copies that into Initialized, its executing state feeds
 * IsLoading, and thrown exceptions go to the inherited handler.
 */
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using ReactiveUI;
using System;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace Alrerel.Notifications
{
    public class NotificationEditExtendedOptionsViewModel : BaseNotificationViewModel
    {
        IApiService _apiService;
        IUserDialogs _userDialogs;
        bool _Initialized;

        public NotificationEditExtendedOptionsViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null, IAppState appState = null) : base(tracker, navigationService, appState)
        {
            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);

            Initialized = false;

            LoadItemsCommand = ReactiveCommand.Create(() => true);

            // StartWith(false) gives IsLoading a value before the command first runs.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);

            LoadItemsCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true, false, false);
            });

            // Initialized stays false until the command has completed at least once.
            LoadItemsCommand.Subscribe(loaded =>
            {
                Initialized = loaded;
            });
        }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> Done { get; private set; }

        public bool Initialized
        {
            get => _Initialized;
            // A property-change notification is raised only when the value actually differs.
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }
    }
}
