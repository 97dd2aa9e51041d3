/*
 * Loads one notification, either handed in through navigation parameters or fetched from the API
 * by the id of a lighter list item, and turns it into display state: recipient and group lists, a
 * readable response strategy, and the message and response options for one locale and delivery
 * target. LoadItemsCommand does the load and, on success, calls RetrieveProperties, which picks a
 * locale and calls GetTargetOptionsFromLocale, which picks a target and calls
 * UpdateTargetBasedProperties. Those three methods read the shared Notification, Locale and
 * Target, so Notification must be set before any of them runs. SendNotification fetches initiator
 * details and sends the user to one of three pages depending on the placeholders. EditNotification
 * opens the edit page with the loaded notification.
 */
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Notification = Alrerel.Models.Notification;
using Alrerel.Resources;
using Alrerel.Services;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Alrerel.Notifications
{
    public class NotificationDetailViewModel : BaseViewModel
    {
        IApiService _apiService;
        IUserDialogs _userDialogs;
        IUserSettings _userSettings;
        Profile _profile;
        /// <summary>
        /// Used only to turn the response strategy into display text.
        /// </summary>
        NotificationHelper notificationHelper = new NotificationHelper();

        /// <summary>
        /// Tracker and navigation service fall back to the Splat locator when null. The other three
        /// dependencies are passed through Resolve with whatever argument was given.
        /// </summary>
        public NotificationDetailViewModel(
            ITracker tracker = null,
            INavigationService navigationService = null,
            IUserDialogs userDialogs = null,
            IUserSettings userSettings = null,
            IApiService apiService = null) : base(
                tracker ?? Locator.Current.GetService<ITracker>(),
                navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = this.Resolve<IApiService>(apiService);
            _userDialogs = this.Resolve<IUserDialogs>(userDialogs);
            _userSettings = this.Resolve<IUserSettings>(userSettings);
            // Stays false until a load returns true, so the view can tell a finished load from one
            // still pending or failed.
            Initialized = false;


            // Yields true only when the notification was obtained and CanView is set. A
            // non-viewable notification yields false, and so does any exception caught below,
            // because the catch falls through to the final return false rather than rethrowing.
            LoadItemsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // The navigation title is shown while loading. If the "title" parameter is
                // missing, PageTitle is null, so the Equals check below is false and the
                // notification's own title is always used.
                PageTitle = NotificationTitle;

                try
                {
                    // Read before RetrieveProperties, which needs _profile.Locale to choose the
                    // display locale.
                    _profile = _userSettings.GetProfile();

                    // A notification passed as "notification" skips the network call. Otherwise
                    // the "item" parameter must be present, because its Id is read directly.
                    if (PassedInNotification == null)
                    {
                        Notification = await _apiService.GetNotificationDetailsAsync(LiteNotification.Id);
                    }
                    else
                    {
                        Notification = PassedInNotification;
                    }

                    if (Notification.CanView)
                    {
                        if (!Notification.Title.Equals(PageTitle))
                        {
                            PageTitle = Notification.Title;
                        }

                        RetrieveProperties();
                        return true;
                    }

                    return false;

                }
                catch (Exception ex)
                {
                    // API errors and all other errors go to HandleException with different flag
                    // sets. Either way the command still produces false.
                    if (ex is ApiException)
                    {
                        await HandleException(ex, false, true, false, true);
                    }
                    else
                    {
                        await HandleException(ex, true, true, false, false);
                    }
                }

                return false;
            });

            // StartWith(false) gives IsLoading a value before the command has ever run.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);

            // Only exceptions that escape the body reach this point, such as one thrown inside
            // HandleException; they are handled without an alert.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, showAlert: false));

            // A false result covers both "no access" and a caught failure, so in both cases the
            // user sees the no-access message and the page is popped.
            LoadItemsCommand.Subscribe(async loaded =>
            {
                if (loaded)
                {
                    Initialized = loaded;
                }
                else
                {
                    await DisplayAlert(Strings.notification_no_access);
                    await NavigatePop(false, true);
                    Initialized = false;
                }
            });

            // Flow: no placeholders goes to confirmation; any non-RECIPIENTS placeholder goes to
            // the detail page; only RECIPIENTS placeholders with additional recipients go to the
            // additional-recipients page; anything else goes to confirmation. For example,
            // [RECIPIENTS, OPTIONS] takes the detail branch because OPTIONS is not RECIPIENTS.
            SendNotification = ReactiveCommand.CreateFromTask(async () =>
            {
                var res = await _apiService.GetNotificationInitiatorDetailsAsync(Notification.Id).ConfigureAwait(false);
                res.SendType = SendType.Normal;
                // True only when the first RECIPIENTS placeholder has a non-null
                // AdditionalRecipients. It is false when there is no such placeholder, because the
                // ?. yields null.
                var any_AdditionalRecipients = res.PlaceHolders.FirstOrDefault(p => p.Type == PlaceHolderType.RECIPIENTS)?.AdditionalRecipients != null;

                if (res.PlaceHolders.Count == 0)
                {
                    await Navigate("notificationinitiatorcomfirmation", new Dictionary<string, object> { { "item", res } });
                }
                else if (res.PlaceHolders.Any(x => x.Type != PlaceHolderType.RECIPIENTS))
                {
                    // Prefills required fields before the detail page. Required OPTIONS get their
                    // default value and are marked valid; required PHONE and EMAIL are marked
                    // valid without a value. Optional placeholders and all other types keep their
                    // state.
                    foreach (var p in res.PlaceHolders)
                    {
                        if (!p.Optional)
                        {
                            switch (p.Type)
                            {
                                case PlaceHolderType.OPTIONS:
                                    p.IsValid = true;
                                    p.Value = p.DefaultValue;
                                    break;
                                case PlaceHolderType.PHONE:
                                case PlaceHolderType.EMAIL:
                                    p.IsValid = true;
                                    break;
                            }
                        }
                    }
                    await Navigate("notificationinitiatordetail", new Dictionary<string, object> { { "item", res } });
                }
                else if (any_AdditionalRecipients)
                {
                    await Navigate("notificationinitiatoradditionalrecipients", new Dictionary<string, object> { { "item", res } });
                }
                else
                {
                    await Navigate("notificationinitiatorcomfirmation", new Dictionary<string, object> { { "item", res } });
                }
            });

            // Same pattern as IsLoading: IsSending reports false until the command first executes.
            SendNotification.IsExecuting.StartWith(false).ToProperty(this, x => x.IsSending, out _IsSending);

            // Unlike loading, send failures are shown to the user with an alert.
            SendNotification.ThrownExceptions.Subscribe(async ex => await HandleException(ex, showAlert: true));

            EditNotification = ReactiveCommand.CreateFromTask(async () =>
            {
                // Passes the already-loaded Notification under the "edit" key; nothing is
                // refetched.
                await Navigate("notificationedit", new Dictionary<string, object> { { "edit", Notification } });
            });
        }

        /// <summary>
        /// User recipients and every other recipient type are split into two comma-joined lists,
        /// with Strings.none when a list is empty. For example, two users and no groups gives "U1,
        /// U2" and none.
        /// </summary>
        public void RetrieveProperties()
        {
            string recipientString = string.Join(", ", Notification.Recipients.Where(x => x.Type == RecipientType.User).Select(x => x.Name).ToArray());
            RecipientString = !string.IsNullOrEmpty(recipientString) ? recipientString : Strings.none;
            string groupsString = string.Join(", ", Notification.Recipients.Where(x => x.Type != RecipientType.User).Select(x => x.Name).ToArray());
            GroupsString = !string.IsNullOrEmpty(groupsString) ? groupsString : Strings.none;
            ResponseStrategy = notificationHelper.HumanizeResponseStrategy(Notification.Options.ResponseStrategy);

            // Uses the profile locale when some root verbiage matches it case-insensitively,
            // otherwise the locale of the first Default-target verbiage. A profile locale "en-us"
            // against verbiage "en-US" is kept here, but the exact comparison in
            // GetTargetOptionsFromLocale then finds no match and switches to the Default locale.
            Locale = Notification.Graph.Root.Verbiage.Any(x => x.Locale.Equals(_profile.Locale, StringComparison.OrdinalIgnoreCase)) ? _profile.Locale : Notification.Graph.Root.Verbiage.FirstOrDefault(x => x.Target == NotificationGraphVerbiageTargets.Default).Locale;
            // Provisional; GetTargetOptionsFromLocale replaces it with the first target available
            // for the chosen locale.
            Target = NotificationGraphVerbiageTargets.Default;

            // Distinct locales across all root verbiage. The selectors are shown only when there
            // is more than one locale to choose from.
            LocaleOptions = new ObservableCollection<string>(Notification.Graph.Root.Verbiage.Select(x => x.Locale).Distinct().ToList());
            DisplayLocaleTargetOptions = LocaleOptions.Count > 1;

            GetTargetOptionsFromLocale();
        }

        /// <summary>
        /// Rebuilds TargetOptions for the current Locale. If no verbiage uses that exact locale, it
        /// first resets Locale to the locale of the first Default-target verbiage. It then selects
        /// the first target and refreshes the text.
        /// </summary>
        public void GetTargetOptionsFromLocale()
        {
            if (Notification.Graph.Root.Verbiage.Any(x => x.Locale == Locale))
            {
                TargetOptions = new ObservableCollection<NotificationGraphVerbiageTargets>(Notification.Graph.Root.Verbiage.Where(x => x.Locale == Locale).Select(x => x.Target).ToList());
            }
            else
            {
                var fallBackLocale = Notification.Graph.Root.Verbiage.Where(x => x.Target == NotificationGraphVerbiageTargets.Default).FirstOrDefault().Locale;
                Locale = fallBackLocale;
                TargetOptions = new ObservableCollection<NotificationGraphVerbiageTargets>(Notification.Graph.Root.Verbiage.Where(x => x.Locale == Locale).Select(x => x.Target).ToList());
            }

            // Takes targets in verbiage order. If the list is empty, this gives the enum's default
            // value.
            Target = TargetOptions.FirstOrDefault();
            UpdateTargetBasedProperties();
        }

        /// <summary>
        /// Message comes from the verbiage that matches both Locale and Target.
        /// </summary>
        public void UpdateTargetBasedProperties()
        {
            var currentVerbiage = Notification.Graph.Root.Verbiage.FirstOrDefault(v => v.Locale == Locale && v.Target == Target);
            Message = currentVerbiage.Text;

            // A new list is assigned, not the old one cleared, so RaiseAndSetIfChanged sees a new
            // reference and notifies the view.
            ResponseOptions = new List<string>();
            foreach (var option in Notification.Graph.Root.Options)
            {
                // Voicemail and Fax targets get no response options, so for them the list stays
                // empty.
                if (Target != NotificationGraphVerbiageTargets.Voicemail && Target != NotificationGraphVerbiageTargets.Fax)
                {
                    // Each root option contributes the text of its verbiage for the same locale
                    // and target, in option order.
                    var responseOption = option.Verbiage.FirstOrDefault(v => v.Locale == Locale && v.Target == Target);
                    ResponseOptions.Add(responseOption.Text);
                }
            }
        }

        /// <summary>
        /// Each of these three reads a navigation parameter, returning null when there are no
        /// parameters or the key is absent. A present value is cast directly to the expected type.
        /// </summary>
        public string NotificationTitle => NavigationParameters?.ContainsKey("title") == true ? (string)NavigationParameters["title"] : null;
        public LiteNotification LiteNotification => NavigationParameters?.ContainsKey("item") == true ? (LiteNotification)NavigationParameters["item"] : null;
        public Notification PassedInNotification => NavigationParameters?.ContainsKey("notification") == true ? (Notification)NavigationParameters["notification"] : null;
        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SendNotification { get; private set; }
        public ReactiveCommand<Unit, Unit> EditNotification { get; private set; }
        /// <summary>
        /// Raises change notifications so bindings refresh when a load replaces the notification.
        /// </summary>
        public Notification Notification
        {
            get { return _Notification; }
            set { this.RaiseAndSetIfChanged(ref _Notification, value); }
        }
        private Notification _Notification;

        public bool Initialized
        {
            get { return _Initialized; }
            set { this.RaiseAndSetIfChanged(ref _Initialized, value); }
        }
        private bool _Initialized;

        public string RecipientString
        {
            get { return _RecipientString; }
            set { this.RaiseAndSetIfChanged(ref _RecipientString, value); }
        }
        private string _RecipientString;

        public string GroupsString
        {
            get { return _GroupsString; }
            set { this.RaiseAndSetIfChanged(ref _GroupsString, value); }
        }
        private string _GroupsString;

        public string ResponseStrategy
        {
            get { return _ResponseStrategy; }
            set { this.RaiseAndSetIfChanged(ref _ResponseStrategy, value); }
        }
        private string _ResponseStrategy;

        public string Message
        {
            get { return _Message; }
            set { this.RaiseAndSetIfChanged(ref _Message, value); }
        }
        private string _Message;

        public string Locale
        {
            get { return _Locale; }
            set { this.RaiseAndSetIfChanged(ref _Locale, value); }
        }

        private string _Locale;

        public string PageTitle
        {
            get { return _PageTitle; }
            set { this.RaiseAndSetIfChanged(ref _PageTitle, value); }
        }

        private string _PageTitle;

        public NotificationGraphVerbiageTargets Target
        {
            get { return _Target; }
            set { this.RaiseAndSetIfChanged(ref _Target, value); }
        }

        private NotificationGraphVerbiageTargets _Target;

        public List<string> ResponseOptions
        {
            get { return _ResponseOptions; }
            set { this.RaiseAndSetIfChanged(ref _ResponseOptions, value); }
        }

        private List<string> _ResponseOptions;

        public ObservableCollection<string> LocaleOptions
        {
            get { return _LocaleOptions; }
            set { this.RaiseAndSetIfChanged(ref _LocaleOptions, value); }
        }

        private ObservableCollection<string> _LocaleOptions;

        public ObservableCollection<NotificationGraphVerbiageTargets> TargetOptions
        {
            get { return _TargetOptions; }
            set { this.RaiseAndSetIfChanged(ref _TargetOptions, value); }
        }

        private ObservableCollection<NotificationGraphVerbiageTargets> _TargetOptions;

        public bool DisplayLocaleTargetOptions
        {
            get { return _DisplayLocaleTargetOptions; }
            set { this.RaiseAndSetIfChanged(ref _DisplayLocaleTargetOptions, value); }
        }

        private bool _DisplayLocaleTargetOptions;

        /// <summary>
        /// Assigned by ToProperty in the constructor. Until then, IsSending falls back to false
        /// through the null check.
        /// </summary>
        public ObservableAsPropertyHelper<bool> _IsSending;
        public bool IsSending => _IsSending?.Value ?? false;
    }
}
