/*
 * Serves one step of a notification-editing flow. The constructor resolves the API and dialog
 * services, then wires a load command whose result sets Initialized and whose busy state drives
 * IsLoading. A NextStep command navigates to the device priorities step.
 */
#region

using System;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using ReactiveUI;

#endregion

namespace Alrerel.Notifications
{
    public class NotificationEditInitiatorFormsViewModel : BaseNotificationViewModel
    {
        private IApiService _apiService;
        private IUserDialogs _userDialogs;
        private bool _Initialized;

        public NotificationEditInitiatorFormsViewModel(ITracker tracker = null, INavigationService navigationService = null,
            IApiService apiService = null,
            IUserDialogs userDialogs = null, IAppState appState = null) : base(tracker, navigationService, appState)
        {
            _apiService = Resolve<IApiService>(apiService);
            _userDialogs = Resolve<IUserDialogs>(userDialogs);

            Initialized = false;
            
            // The command ignores its input and always yields true, so running it only marks the
            // view model initialized through the subscription below.
            LoadItemsCommand = ReactiveCommand.Create<bool>(() => true);
            // StartWith(false) gives IsLoading a value before the first execution.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);
            // Without a ThrownExceptions subscriber, ReactiveUI rethrows command errors; here they
            // go to HandleException instead.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex));

            LoadItemsCommand.Subscribe(loaded => { Initialized = loaded; });
            
            NextStep = ReactiveCommand.CreateFromTask(async () =>
            {
                await NavigateNext("notificationeditdevicepriorities");
            });
        }

        /// <summary>
        /// Loads the items command.
        /// </summary>
        /// <value>The load items command.</value>
        public ReactiveCommand<System.Reactive.Unit, bool> LoadItemsCommand { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NextStep { get; private set; }
        
        public bool Initialized
        {
            get => _Initialized;
            // Change notification fires only when the new value differs.
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }
    }
}
