/*
 * Loads the division list for a notification into a shared division-selection view model that
 * arrives in the navigation parameters, and lets the user pick one. A navigation flag chooses the
 * create or edit API call. Each load result sets Initialized, and the command's IsExecuting drives
 * IsLoading. Picking a division saves it through the shared view model and then pops the page.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Models;
using Alrerel.Services;
using ReactiveUI;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Xamarin.Forms;

namespace Alrerel.Notifications
{
    public class NotificationDivisionViewModel : BaseNotificationViewModel
    {
        IApiService _apiService;
        IUserDialogs _userDialogs;

        public NotificationSelectDivisionViewModel DivisionViewModel
        {
            get
            {
                // Yields null when there are no parameters or no "division" key, so the commands
                // below depend on the caller passing it.
                if (!(NavigationParameters?.ContainsKey("division") ?? false)) return null;
                return (NotificationSelectDivisionViewModel)NavigationParameters["division"];
            }
        }

        public bool IsCreateNew
        {
            get
            {
                // A missing "create" key means edit mode.
                if (!(NavigationParameters?.ContainsKey("create") ?? false)) return false;
                return (bool)NavigationParameters["create"];
            }
        }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> Cancel { get; private set; }
        public ReactiveCommand<Division, Unit> SelectDivision { get; private set; }

        bool _Initialized;
        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }
        
        public NotificationDivisionViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null, IAppState appState = null)
            : base(tracker, navigationService, appState)
        {
            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);

            Initialized = false;

            LoadItemsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Failures, including a null DivisionViewModel, are captured, reported through
                // HandleException and turned into a false result, so the command does not fault.
                Exception loadItemsError = null;
                try
                {
                    DivisionViewModel.Division = IsCreateNew ? await _apiService.GetDivisionForCreateNotificationAsync().ConfigureAwait(false) : await _apiService.GetDivisionForEditNotificationAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    loadItemsError = ex;
                }

                if (loadItemsError != null)
                {
                    await HandleException(loadItemsError, false, true, false, true);
                    // The item not loaded
                    return false;
                }

                return true;
            });

            // StartWith(false) gives IsLoading a defined value before the first execution.
            _isLoading = LoadItemsCommand.IsExecuting
                .StartWith(false)
                .ToProperty(this, x => x.IsLoading);

            // Handles exceptions that escape the task body, such as one thrown by HandleException
            // itself.
            LoadItemsCommand
                .ThrownExceptions
                .Subscribe(async ex =>
                {
                    await HandleException(ex, false);
                });

            // Initialized follows the latest result, so a failed reload sets it back to false.
            LoadItemsCommand.Subscribe(loaded =>
            {
                Initialized = loaded;
            });

            Cancel = ReactiveCommand.CreateFromTask(async () =>
            {
                await NavigatePop(false, true);
            });

            SelectDivision = ReactiveCommand.CreateFromTask<Division>(async (division) =>
            {
                // The selection must be set before Save runs, and the page pops only after the
                // save completes.
                DivisionViewModel.SelectedDivision = division;
                await DivisionViewModel.Save.Execute();
                await NavigatePop(false, true);
            });
        }
    }
}
