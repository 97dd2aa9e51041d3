/*
 * Fetches a recipient's detail record through the API service and exposes its fields as bindable
 * properties for a detail page. Initialize runs LoadRecipientInfo, which asks the API for details
 * of the Recipient taken from the navigation parameters. The command's result is handled by a
 * subscription that fills RecipientInfoItem, Initialized and the display fields. IsLoading follows
 * the command's execution state, and IsVisible turns true once that first run emits.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;

namespace Alrerel.Recipients
{
    public class RecipientDetailViewModel : BaseViewModel
    {
        IApiService _apiService;
        IUserDialogs _userDialogs;
        RecipientInfo _RecipientInfoItem;
        bool _Initialized;
        bool _IsVisible;
        string _UserName;
        string _Division;
        string _EmployeeId;
        Models.RecipientHelper recipientHelper = new Models.RecipientHelper();

        public RecipientDetailViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null)
                : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = this.Resolve(apiService);
            _userDialogs = this.Resolve(userDialogs);
            Initialized = false;

            // Errors are caught inside the task, so the command emits null instead of faulting and
            // its subscribers still run.
            LoadRecipientInfo = ReactiveCommand.CreateFromTask(async _ =>
            {
                Exception exception = null;
                RecipientInfo item = null;

                try
                {
                    item = await _apiService.GetRecipientDetailsAsync(Recipient).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    exception = e;
                }

                if (exception != null)
                {
                    // HandleException is awaited outside the catch block, after the failed call
                    // has been recorded.
                    await HandleException(exception);
                }

                return item;
            });

            // StartWith(false) gives IsLoading a defined false value before the command has ever
            // run.
            LoadRecipientInfo.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);

            LoadRecipientInfo.Subscribe(item =>
            {
                RecipientInfoItem = item;
                // A null result leaves Initialized false and skips the field updates, so UserName,
                // Division and EmployeeId keep their previous values.
                Initialized = item != null;

                if (Initialized)
                {
                    // An empty or missing id shows as "-" on screen. Division gets no placeholder
                    // and is copied as is.
                    EmployeeId = RecipientInfoItem.EmployeeId.HasValue() ? RecipientInfoItem.EmployeeId : "-";
                    UserName = RecipientInfoItem.UserName.HasValue() ? RecipientInfoItem.UserName : "-";
                    Division = RecipientInfoItem.Division;
                }
            });
        }

        public Recipient Recipient
        {
            get
            {
                // Comparing against true covers both a null parameter dictionary and a missing
                // "item" key, and both yield null.
                if (NavigationParameters?.ContainsKey("item") != true)
                    return null;

                // The direct cast throws if the stored value is not a Recipient.
                return (Recipient)NavigationParameters["item"];
            }
        }

        public ReactiveCommand<System.Reactive.Unit, RecipientInfo> LoadRecipientInfo { get; private set; }

        public RecipientInfo RecipientInfoItem
        {
            get { return _RecipientInfoItem; }
            set { this.RaiseAndSetIfChanged(ref _RecipientInfoItem, value); }
        }

        public bool Initialized
        {
            get { return _Initialized; }
            set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { this.RaiseAndSetIfChanged(ref _IsVisible, value); }
        }

        public string UserName
        {
            get { return _UserName; }
            set { this.RaiseAndSetIfChanged(ref _UserName, value); }
        }

        public string Division
        {
            get { return _Division; }
            set { this.RaiseAndSetIfChanged(ref _Division, value); }
        }

        public string EmployeeId
        {
            get { return _EmployeeId; }
            set { this.RaiseAndSetIfChanged(ref _EmployeeId, value); }
        }

        public override Task Initialize()
        {
            // IsVisible becomes true whenever the command emits, including the null it returns
            // after a failure.
            LoadRecipientInfo.Execute().Subscribe(x => IsVisible = true);
            return base.Initialize();
        }
    }
}
