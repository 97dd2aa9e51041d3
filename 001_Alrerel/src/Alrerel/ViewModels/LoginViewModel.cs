/*
 * Drives the sign-in screen, which switches among three forms: username and password login,
 * requesting a one-time code by email or phone, and entering that code. The constructor wires
 * everything reactively: observed properties derive the visible form, the validity flags and each
 * command's can-execute state, and each command's exceptions go either to alerts or to the shared
 * exception handler. Login, code request and code verification each pass through
 * ShouldAllowRequest, which keeps a stored queue of recent attempt times per action and refuses a
 * call once a limit is reached inside a 15-minute window. A successful login stores the accounts
 * and clears all three queues, then either sets up the single account and navigates on, or sends
 * the user to choose an account.
 */
using Acr.Settings;
using Acr.UserDialogs;
using IsValid;
using Newtonsoft.Json;
using Alrerel.Controls;
using Alrerel.Core;
using Alrerel.Core.Interfaces;
using Alrerel.Country;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.Services;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Alrerel.ViewModels
{
    public class LoginViewModel : BaseViewModel, IEnableLogger
    {
        readonly IApiService _apiService;
        readonly IUserSettings _settings;
        readonly IUserDialogs _userDialogs;
        readonly IPushService _pushService;
        readonly IDeviceService _deviceService;
        readonly ICountryService _countryService;
        readonly IJailbreakDetectorService _jailbreakDetectorService;
        private readonly ILogsFileService _logsFileService;

        /// <summary>
        /// Number of consecutive taps on the hidden dev-mode trigger, where each tap comes no more
        /// than 2 seconds after the one before; lastTick holds the time of the latest tap.
        /// </summary>
        int debugMenuCounter = 0;
        DateTime lastTick;
        /// <summary>
        /// Taps needed in one run before the dev-mode toggle popup opens.
        /// </summary>
        const int _minDebugMenuCount = 8;
        string _username;
        string _password;
        string _environment;
        string _customEnvironment;

        /// <summary>
        /// Window for the attempt limits: a stored attempt older than 15 minutes no longer counts
        /// against any limit.
        /// </summary>
        TimeSpan _timeSpan = new TimeSpan(0, 15, 0);

        ObservableAsPropertyHelper<bool> _isValid;
        ObservableAsPropertyHelper<bool> _isCodeValid;
        public ObservableAsPropertyHelper<bool> _isExecuting;
        public ObservableAsPropertyHelper<bool> _IsRequestingCode;


        string _visibleForm;
        bool _ShowRequestCode;
        bool _ShowVerifyCode;
        bool _ShowLogin;
        string _TextCode;
        string _requestCodeEntry;
        string _requestCodePhone;
        string _version;
        bool _isCustomEnvironment;

        public LoginViewModel(ITracker tracker,
            INavigationService navigationService,
            IApiService apiService,
            IUserSettings settings,
            IUserDialogs userDialogs,
            IPushService pushService,
            IDeviceService deviceService,
            ILocalize localize,
            ICountryService countryService,
            IJailbreakDetectorService jailbreakDetectorService,
            ILogsFileService logsFileService)
            : base(tracker, navigationService)
        {
            _apiService = apiService;
            _settings = settings;
            _userDialogs = userDialogs;
            _pushService = pushService;
            _deviceService = deviceService;
            _countryService = countryService;
            _jailbreakDetectorService = jailbreakDetectorService;
            _logsFileService = logsFileService;

            // The device's country code picks the initial dial code for the phone option; later
            // picks in CountryViewModel replace it, and null selections are ignored.
            var country = localize.GetCountryCode();
            CountryViewModel = new CountryViewModel(null, null, _countryService);
            SelectedCountry = _countryService.GetCountry(country);
            this.WhenAnyValue(p => p.CountryViewModel.SelectedCountry)
                .Where(v => v != null)
                .Subscribe(selectedCountry => this.SelectedCountry = selectedCountry);

            ShowLogin = true;
            Title = Strings.sign_in;
            var version = _deviceService.GetVersion();
            // Keeps only the part of the version text before the first '('.
            this.Version = version.Substring(0, version.IndexOf('('));

            // Going to any form other than verifycode resets the stored environment, so moving to
            // verifycode keeps whatever environment is in effect.
            ChangeFormCommand = ReactiveCommand.Create<string>(p =>
            {
                if (p != "verifycode")
                    _settings.ResetEnvironment();

                VisibleForm = p;
            });

            ChangeFormCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, false, true, false, false));

            // For the three known names exactly one form flag is true; any other value hides all
            // three forms. The title is sign_in in every case.
            this.WhenAnyValue(e => e.VisibleForm).Subscribe(visibleForm =>
            {
                ShowLogin = visibleForm == "login";
                ShowVerifyCode = visibleForm == "verifycode";
                ShowRequestCode = visibleForm == "requestcode";
                switch (visibleForm)
                {
                    case var items when items == "login":
                        Title = Strings.sign_in;
                        break;
                    case var items when items == "verifycode":
                        Title = Strings.sign_in;
                        break;
                    case var items when items == "requestcode":
                        Title = Strings.sign_in;
                        break;
                }
            });

            // The login form is valid only while it is shown and when username and password each
            // have at least 2 characters; for example 'ab' and 'xy' pass but 'a' does not.
            this.WhenAnyValue(
                    _ => _.Username,
                    p => p.Password,
                    s => s.ShowLogin,
                (username, password, showLogin) => !string.IsNullOrEmpty(username) && username.Length > 1 && !string.IsNullOrEmpty(password) && password.Length > 1 && showLogin)
                .ToProperty(this, v => v.IsValid, out _isValid);

            var canLogin = this
                .WhenAnyValue(
                    x => x.IsLoading,
                    x => x.IsValid,
                    (isLoading, IsValid) => !isLoading && IsValid);

            // IsLoading is set from LoginCode's execution state further down, so this command is
            // also disabled while a code login is running.
            Login = ReactiveCommand.CreateFromTask(LoginAsync, canLogin);

            Login.IsExecuting.StartWith(false).ToProperty(this, x => x.IsExecuting, out _isExecuting);

            // An API error shows the server's message text, or a fixed wrong-credentials message
            // when the body is blank; any other exception goes to the shared handler.
            Login.ThrownExceptions.Subscribe(async ex =>
            {
                if (ex is ApiException apiException)
                {
                    var errorMessage = string.IsNullOrWhiteSpace(apiException.Content) ? "Invalid username or password" : apiException.Content;
                    await _userDialogs.AlertAsync(errorMessage, "Error", Strings.ok);
                }
                else
                    await HandleException(ex, true, true, false, false);
            });

            this.WhenAnyValue(_ => _.TextCode, s => s.ShowVerifyCode, (code, showLogin) => !string.IsNullOrEmpty(code) && showLogin)
                .ToProperty(this, v => v.IsCodeValid, out _isCodeValid);

            var canLoginCode = this
                .WhenAnyValue(
                    x => x.IsLoading,
                    x => x.IsCodeValid,
                    (isLoading, IsCodeValid) => !isLoading && IsCodeValid);

            LoginCode = ReactiveCommand.CreateFromTask(LoginCodeAsync, canLoginCode);

            // This is the only place in this class that feeds IsLoading, and both canLogin and
            // canLoginCode read it.
            LoginCode.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);

            LoginCode.ThrownExceptions.Subscribe(async ex =>
            {
                if (ex is ApiException apiException)
                {
                    var errorMessage = string.IsNullOrWhiteSpace(apiException.Content) ? "Invalid code" : apiException.Content;
                    await _userDialogs.AlertAsync(errorMessage, "Error", Strings.ok);
                }
                else
                    await HandleException(ex, true, true, false, false);

                // Runs after either alert path, and reads the dev-mode flag at that moment.
                _tracker.TrackDevModeException(ex, "Dev Mode - VerifyCode Exception", settings.IsDevModeActive);
            });

            // A request is allowed with a valid email, or with a phone made only of digits and at
            // most 15 characters long; when neither holds, the command is disabled.
            var canRequestCode = this.WhenAnyValue(x => x.RequestCodeEntry, x => x.RequestCodePhone,
                   (requestCodeEntry, requestCodePhone)
                       => (!string.IsNullOrWhiteSpace(requestCodeEntry) && requestCodeEntry.IsValid().Email()) ||
                          (!string.IsNullOrWhiteSpace(requestCodePhone) && requestCodePhone.All(char.IsDigit) && requestCodePhone.Length <= 15));

            // Typing in one of the two inputs clears the other, so at most one holds text and the
            // request knows which channel was chosen.
            this.WhenAnyValue(x => x.RequestCodeEntry)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Subscribe(x => RequestCodePhone = "");
            this.WhenAnyValue(x => x.RequestCodePhone)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Subscribe(x => RequestCodeEntry = "");

            RequestCode = ReactiveCommand.CreateFromTask(async () =>
            {
                BaseModel result;
                // At most 5 code requests are allowed per 15 minutes. A refused request makes a
                // LimitReached result without calling the API, and the queue is stored only when
                // the request is allowed.
                var (shouldAllowRequest, requestQueue) = ShouldAllowRequest(_settings.RequestCodeQueue, 5);

                if (shouldAllowRequest)
                {
                    _settings.RequestCodeQueue = requestQueue;
                    RequestCodeEntry = RequestCodeEntry.Trim().Replace(" ", "");
                    var search = RequestCodeEntry;
                    // For a phone, the search is the dial code without '+' followed by the phone
                    // number without spaces; for example '+1' and '555 0100' give '15550100'.
                    // Otherwise the email text with spaces removed is sent.
                    if (!string.IsNullOrWhiteSpace(RequestCodePhone))
                        search = $"{SelectedCountry.dial_code.Replace("+", "")}{RequestCodePhone.Trim().Replace(" ", "")}";
                    result = await _apiService.RequestCode(search, _jailbreakDetectorService.CheckIsJailBroken());
                }
                else
                {
                    result = new BaseModel { LimitReached = true };
                }

                return result;
            }, canRequestCode);

            // There are three outcomes. Limit reached shows the minutes left to wait. Success
            // shows a message for the channel used and switches to the verifycode form. Anything
            // else, null included, shows the generic invalid message with no title.
            RequestCode.Subscribe(async r =>
            {
                var message = Strings.invalid_request_code;
                var title = "";
                if (r != null && r.LimitReached)
                {
                    title = Strings.max_limit_reached;
                    // The wait is counted from the oldest stored attempt: if it was 6 minutes ago,
                    // the message shows 15 - 6 = 9.
                    var timeDiff = DateTime.UtcNow - _settings.RequestCodeQueue.Peek();
                    message = string.Format(Alrerel.Resources.Strings.retry_attempts_exceeded_text, 15 - timeDiff.Minutes);
                }
                else if (r != null && r.Success)
                {
                    if (!string.IsNullOrWhiteSpace(RequestCodePhone))
                        message = Strings.success_request_code_phone;
                    else
                        message = Strings.success_request_code_email;
                    title = Strings.success;
                    await ChangeFormCommand.Execute("verifycode");
                }

                await DisplayAlert(message, title, "");
            });

            RequestCode.IsExecuting.StartWith(false).ToProperty(this, x => x.IsRequestingCode, out _IsRequestingCode);
            RequestCode.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleRequestCodeException(ex, true);
                _tracker.TrackDevModeException(ex, "Dev Mode - RequestCode Exception", settings.IsDevModeActive);
            });

            // Opens an action sheet of regions and stores the choice. It maps the choice to a
            // configuration environment: UK to EU, Canada and Custom to OnPrem, and any other
            // choice (US) to Cloud.
            SelectEnvironment = ReactiveCommand.CreateFromTask(async () =>
            {
                var actionSheetPopupPage = new ActionSheetPopupPage(new string[] { "US", "Canada", "UK", Strings.custom }, Strings.environment);
                // The subscription is added to SubscriptionDisposables, so it is released with the
                // view model's other subscriptions.
                actionSheetPopupPage.Selected.Where(p => p != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(choice =>
                    {
                        this.Environment = choice;
                        this.IsCustomEnvironment = choice.Equals(Strings.custom, StringComparison.OrdinalIgnoreCase);
                        // Leaving Custom clears any typed custom address, so LoginAsync does not
                        // parse it.
                        if (!this.IsCustomEnvironment)
                            this.CustomEnvironment = null;

                        if (choice.Equals("UK"))
                            Config.SetEnvironemnt(EnvironmentType.EU);
                        else if (choice.Equals("Canada"))
                            Config.SetEnvironemnt(EnvironmentType.OnPrem);
                        else if (this.IsCustomEnvironment)
                            Config.SetEnvironemnt(EnvironmentType.OnPrem);
                        else
                            Config.SetEnvironemnt(EnvironmentType.Cloud);
                    }).DisposeWith(this.SubscriptionDisposables);

                await PopupNavigation.Instance.PushAsync(actionSheetPopupPage);
            });

            // Hidden dev-mode trigger: 8 taps, each within 2 seconds of the one before, open a
            // popup that toggles dev mode. A gap over 2 seconds restarts the run at 1. For
            // example, taps at 0, 1, ..., 7 seconds reach 8 on the last tap, and the counter goes
            // back to 0.
            DevModeCommand = ReactiveCommand.Create((Unit _) =>
            {
                var tapTime = DateTime.Now;
                if (debugMenuCounter == 0)
                {
                    debugMenuCounter++;
                }
                else
                {
                    if ((tapTime - lastTick).TotalSeconds <= 2)
                    {
                        debugMenuCounter++;
                    }
                    else
                    {
                        debugMenuCounter = 1;
                    }

                    if (debugMenuCounter >= _minDebugMenuCount)
                    {
                        debugMenuCounter = 0;
                        var popup = new PopupControl(this._settings.IsDevModeActive ? Strings.dev_mode_deactivated : Strings.dev_mode_activated,
                  "", Strings.yes, null, false, true, false, true);
                        PopupNavigation.Instance.PushAsync(popup).ConfigureAwait(false);
                        // Confirming the popup flips dev mode; switching it off also sends a
                        // problem report.
                        popup.OnOkClicked = async () =>
                        {
                            _settings.IsDevModeActive = !_settings.IsDevModeActive;
                            if (!_settings.IsDevModeActive)
                                await ReportProblem();
                        };
                    }
                }
                // Recorded on every tap, including the one that opens the popup, so the next gap
                // is measured from it.
                lastTick = tapTime;
            });
        }


        /// <summary>
        /// Sends a diagnostic report with placeholder profile fields, because no user is signed in,
        /// together with logcat entries and the push permission state. Failures are sent to the
        /// tracker and not rethrown.
        /// </summary>
        public async Task ReportProblem()
        {
            var profile = new Profile
            {
                FirstName = "Not Logged In",
                Environment = "Dev Mode",
                Organization = "Dev Mode Diagnosis",
            };
            try
            {
                var logcatLogs = _tracker.FetchLogcatEntries();
                var push = await _pushService.IsPushNotificaitonsPermissionEnabled();
                _logsFileService.ReportProblem(profile, logcatLogs, push);
            }
            catch (Exception ex)
            {
                _tracker.TrackException(ex, new Dictionary<string, string> { { "CRASH", "DevMode Deactivation Error" }, { "User", profile.FullName } });
            }
        }

        /// <summary>
        /// Works on a copy of the stored queue. It drops timestamps older than 15 minutes from the
        /// front, allows the call when fewer than maxAttempt remain, and then records the current
        /// time. For example, with maxAttempt 3 and stored times 16, 10 and 2 minutes ago, the
        /// first is dropped, 2 &lt; 3 allows the call, and the returned queue again holds three
        /// entries.
        /// </summary>
        private (bool shouldAllowRequest, Queue<DateTime> requestQueue) ShouldAllowRequest(Queue<DateTime> collection, int maxAttempt)
        {
            var requestQueue = new Queue<DateTime>(collection);
            // Checking only the front works because entries are enqueued in time order, oldest
            // first.
            while (requestQueue.Count > 0 && requestQueue.Peek().Add(_timeSpan) < DateTime.UtcNow)
            {
                requestQueue.Dequeue();
            }
            var shouldAllowRequest = requestQueue.Count < maxAttempt;
            if (shouldAllowRequest)
                requestQueue.Enqueue(DateTime.UtcNow);

            return (shouldAllowRequest, requestQueue);
        }

        /// <summary>
        /// Resets the environment when no logout state is stored yet or the last state was a
        /// logout; after a login the flag is false and the environment is kept.
        /// </summary>
        public void OnAppearing()
        {
            if (_settings.IsUserLogout == null
                || _settings.IsUserLogout.Value)
            {
                _settings.ResetEnvironment();
            }
        }

        public async Task LoginAsync()
        {

            // At most 3 password logins are allowed per 15 minutes. The attempt is recorded before
            // the API call, so failed logins count toward the limit too.
            var (shouldAllowRequest, requestQueue) = ShouldAllowRequest(_settings.LoginRequestQueue, 3);

            if (shouldAllowRequest)
            {
                _settings.LoginRequestQueue = requestQueue;
                // A custom address is normalised before it is sent with the login call.
                if (CustomEnvironment.HasValue()) // if custom environment
                {
                    ParseCustomEnvironment();
                }
                var accounts = await _apiService.LoginAsync(Username, Password, Environment, CustomEnvironment, _jailbreakDetectorService.CheckIsJailBroken()).ConfigureAwait(false);
                // Marks the session as logged in, so OnAppearing keeps the environment next time.
                _settings.IsUserLogout = false;
                _tracker.TrackEvent("Tap Login Success");
                await LoginSuccess(accounts);
            }
            else
            {
                // The wait is measured from the oldest attempt still in the stored queue.
                var diff = DateTime.UtcNow - _settings.LoginRequestQueue.Peek();
                await DisplayAlert(string.Format(Alrerel.Resources.Strings.retry_attempts_exceeded_text, 15 - diff.Minutes), Alrerel.Resources.Strings.max_limit_reached, "");
            }
        }

        private void ParseCustomEnvironment()
        {
            CustomEnvironment = CustomEnvironment.TrimEnd('/', '\\');
            var parts = CustomEnvironment.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            CustomEnvironment = "https://" + (parts.Length > 1 ? parts[1] : parts[0]);
        }

        public async Task LoginCodeAsync()
        {
            // Code verification uses the same 15-minute window, with a limit of 5 attempts.
            var (shouldAllowRequest, requestQueue) = ShouldAllowRequest(_settings.VerifyCodeQueue, 5);

            if (shouldAllowRequest)
            {
                _settings.VerifyCodeQueue = requestQueue;
                // The locale is fixed here, not taken from the device.
                var locale = "en_US";
                var accounts = await _apiService.LoginCodeAsync(TextCode.Trim(),
                                                                _settings.GetPushTokenOrDefault(true),
                                                                locale, App.Instance.AppId,
                                                                App.Instance.RuntimeUserAgent,
                                                                _jailbreakDetectorService.CheckIsJailBroken()).ConfigureAwait(false);
                _settings.IsUserLogout = false;
                _tracker.TrackEvent("Tap Login with Code Success");
                await LoginSuccess(accounts, true);
            }
            else
            {
                var diff = DateTime.UtcNow - _settings.VerifyCodeQueue.Peek();
                await DisplayAlert(string.Format(Alrerel.Resources.Strings.retry_attempts_exceeded_text, 15 - diff.Minutes), Strings.max_limit_reached, "");
            }
        }

        /// <summary>
        /// A null or empty result returns with no navigation. Otherwise all three attempt queues
        /// are cleared and the accounts are stored, and then the code chooses between going
        /// straight in and the account picker.
        /// </summary>
        private async Task LoginSuccess(IEnumerable<AuthModel> accounts, bool loginWithCode = false)
        {
            if (accounts == null || !accounts.Any())
                return;

            _settings.LoginRequestQueue = new Queue<DateTime>(3);
            _settings.RequestCodeQueue = new Queue<DateTime>(5);
            _settings.VerifyCodeQueue = new Queue<DateTime>(5);
            _settings.Accounts = accounts;

            if (accounts.Count() == 1)
            {
                var account = accounts.First();
                // After a password login, the selected environment always replaces the profile's.
                // After a code login, it is used only when the server returned an empty string.
                if (!loginWithCode || (loginWithCode && account.Profile.Environment == string.Empty))
                {
                    account.Profile.Environment = Environment;
                }
                account.Profile.CustomEnvironment = CustomEnvironment;
                IdentityContext.Instance.Set(account, _settings, _tracker);
                // Push registration uses the environment decided just above.
                await _pushService.RegisterAsync(account.Profile.Environment).ConfigureAwait(false);
                await HandleNavigation();
            }
            else
            {
                // Several accounts go to the chooseaccount page; Accounts was already stored
                // above.
                await Navigate("chooseaccount", null, true, true);
            }
        }

        /// <summary>
        /// When the page was opened to reauthorize, it pops back to the previous page; otherwise it
        /// goes to main.
        /// </summary>
        private async Task HandleNavigation()
        {
            if (Reauthorize)
                await NavigatePop(true, true, true);
            else
                await Navigate("main", null, true, true);
        }

        /// <summary>
        /// True only when navigation parameters exist, contain reauthorize, and that value, cast to
        /// bool, is true.
        /// </summary>
        public bool Reauthorize => NavigationParameters?.ContainsKey("reauthorize") ?? false ? (bool)NavigationParameters["reauthorize"] : false;
        public string Username
        {
            get => _username;
            set => this.RaiseAndSetIfChanged(ref _username, value);
        }
        public string Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }
        public string Environment
        {
            get => _environment;
            set => this.RaiseAndSetIfChanged(ref _environment, value);
        }
        public string CustomEnvironment
        {
            get => _customEnvironment;
            set => this.RaiseAndSetIfChanged(ref _customEnvironment, value);
        }
        /// <summary>
        /// The helpers are null until the constructor wires them, so these report false before
        /// then.
        /// </summary>
        public bool IsValid => _isValid?.Value ?? false;
        public bool IsCodeValid => _isCodeValid?.Value ?? false;
        public bool IsExecuting => _isExecuting?.Value ?? false;
        public bool IsRequestingCode => _IsRequestingCode?.Value ?? false;
        public ReactiveCommand<Unit, Unit> Login { get; }
        public ReactiveCommand<Unit, Unit> LoginCode { get; }
        public ReactiveCommand<string, Unit> ChangeFormCommand { get; }
        /// <summary>
        /// Returns the server result, or a LimitReached model when the local limit refused the
        /// request.
        /// </summary>
        public ReactiveCommand<Unit, BaseModel> RequestCode { get; }
        public ReactiveCommand<Unit, Unit> SelectEnvironment { get; }
        public ReactiveCommand<Unit, Unit> DevModeCommand { get; }


        public string VisibleForm
        {
            get { return _visibleForm; }
            set { this.RaiseAndSetIfChanged(ref _visibleForm, value); }
        }

        public bool ShowRequestCode
        {
            get { return _ShowRequestCode; }
            set { this.RaiseAndSetIfChanged(ref _ShowRequestCode, value); }
        }
        public bool ShowVerifyCode
        {
            get { return _ShowVerifyCode; }
            set { this.RaiseAndSetIfChanged(ref _ShowVerifyCode, value); }
        }
        public bool ShowLogin
        {
            get { return _ShowLogin; }
            set { this.RaiseAndSetIfChanged(ref _ShowLogin, value); }
        }
        public string TextCode
        {
            get { return _TextCode; }
            set { this.RaiseAndSetIfChanged(ref _TextCode, value); }
        }
        public string RequestCodeEntry
        {
            get { return _requestCodeEntry; }
            set { this.RaiseAndSetIfChanged(ref _requestCodeEntry, value); }
        }
        public string RequestCodePhone
        {
            get { return _requestCodePhone; }
            set { this.RaiseAndSetIfChanged(ref _requestCodePhone, value); }
        }
        public string Version
        {
            get { return _version; }
            set { this.RaiseAndSetIfChanged(ref _version, value); }
        }

        public bool IsCustomEnvironment
        {
            get { return _isCustomEnvironment; }
            set { this.RaiseAndSetIfChanged(ref _isCustomEnvironment, value); }
        }

        ReactiveCommand<CountryViewModel, CountryViewModel> _NavigateToCountryPicker;
        public ReactiveCommand<CountryViewModel, CountryViewModel> NavigateToCountryPicker
        {
            get => _NavigateToCountryPicker;
            set { this.RaiseAndSetIfChanged(ref _NavigateToCountryPicker, value); }
        }

        /// <summary>
        /// Supplies the dial code put in front of phone numbers in RequestCode; it follows
        /// CountryViewModel's selection.
        /// </summary>
        CountryCode _SelectedCountry;
        public CountryCode SelectedCountry
        {
            get => _SelectedCountry;
            set { this.RaiseAndSetIfChanged(ref _SelectedCountry, value); }
        }

        CountryViewModel _countryViewModel;
        public CountryViewModel CountryViewModel
        {
            get => _countryViewModel;
            set { this.RaiseAndSetIfChanged(ref _countryViewModel, value); }
        }
    }
}
