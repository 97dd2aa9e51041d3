/*
 * Drives the side menu: it loads the user's profile, turns the profile's features into flags for
 * menu entries, and routes menu taps either to in-app pages or to the external browser.
 * RegisterObservables must run before the commands are used, because it creates LoadProfile,
 * Logout, Checkin and MenuItem and wires up their error handlers. Profile data reaches the shared
 * _profile field from three sources: the cached copy in user settings, the result of LoadProfile,
 * and the settings' Profile stream. Each of these paths then calls HandleProfileChangedAsync to
 * recompute CanCheckin, the CanView flags, CheckedIn and LocationCityState. The emergency-number
 * lookups inside LoadProfile handle their own errors, so the profile fetch still runs when they
 * fail.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Alrerel.Core;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.Models;
using Plugin.Permissions.Abstractions;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Alrerel.ViewModels
{
    public class MenuViewModel : BaseViewModel, IEnableLogger
    {
        private IApiService _apiService;
        private IIncidentApiService _incidentApiService;
        private IOpenBrowser _openBrowserService;
        private IUserDialogs _userDialogs;
        private IPermissions _permissions;
        private IDeviceService _phoneService;
        private IUserSettings _userSettings;
        private ICacheService _cacheService;
        private ITokenHandler _tokenHandler;
        private IPushService _pushService;

        public MenuViewModel(ITracker tracker, INavigationService navigationService , IApiService apiService, IIncidentApiService incidentApiService, IOpenBrowser openBrowserService, IUserDialogs userDialogs, IPermissions permissions, IDeviceService phoneService, IUserSettings userSettings, ICacheService cacheService, ITokenHandler tokenHandler, IPushService pushService) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _incidentApiService = incidentApiService;
            _openBrowserService = openBrowserService;
            _userDialogs = userDialogs;
            _permissions = permissions;
            _phoneService = phoneService;
            _userSettings = userSettings;
            _cacheService = cacheService;
            _tokenHandler = tokenHandler;
            _pushService = pushService;
        }

        /// <summary>
        /// Read straight from user settings on every get, and no change notification is raised
        /// here, so a binding only sees a new value when it reads the property again.
        /// </summary>
        public bool IsProfileAdded => _userSettings.IsDeviceProfileAdded;

        /// <summary>
        /// Offers a push registration retry only while ShowRetryPopupFlag is false; the flag is set
        /// right after the alert is shown, so later calls do nothing. When the user chooses retry,
        /// registration runs against the active environment.
        /// </summary>
        public void AddUserProfile()
        {
            if (!_userSettings.ShowRetryPopupFlag)
            {
                Helper.ShowRetryAlert(retry =>
                {
                    if (retry) _pushService.RegisterAsync(_userSettings.ActiveEnvironment);
                }, "Register Push");
                _userSettings.ShowRetryPopupFlag = true;
            }
        }

        /// <summary>
        /// The ThrownExceptions subscriptions and the settings Profile subscription are tied to
        /// SubscriptionDisposables, so they are released together with the view model's other
        /// subscriptions.
        /// </summary>
        public override void RegisterObservables()
        {

            // Sets the flags from the cached profile first so they do not wait for the network,
            // then refreshes the emergency data, and finally returns the API profile as the
            // command's result.
            LoadProfile = ReactiveCommand.CreateFromTask<Profile>(async _ =>
            {
                //populate _profile from cached profile
                _profile = _userSettings.GetProfile();
                // If nothing is cached, HandleProfileChangedAsync itself attempts a fetch before
                // it clears the flags.
                await HandleProfileChangedAsync();

                //get emergency numbers
                await GetEmergencyNumbers().ConfigureAwait(false);
                // Both emergency lookups catch and report their own exceptions, so a failure here
                // does not stop the profile request below.
                await GetCustomEmergencyNumber();

                //get profile from API
                return await GetProfile();
            });

            // Exceptions that escape the command body, such as one thrown while applying the
            // cached profile, are routed here instead of faulting the command's result stream.
            LoadProfile.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex);
            }).DisposeWith(SubscriptionDisposables);


            //when Profile is loaded, record it and handle any Visibility changes
            LoadProfile.Where(p => p != null).Subscribe(async p =>
            {
                // Only non-null results replace _profile. When GetProfile failed and returned
                // null, the cached profile and the flags already computed from it stay in place.
                _profile = p;
                await HandleProfileChangedAsync();

            });


            // Logout is handed entirely to the token handler, and its failures go through
            // HandleException with the same options the navigation commands use.
            Logout = ReactiveCommand.CreateFromTask(async () =>
            {
                await _tokenHandler.Logout();
            });
            Logout.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true);
            }).DisposeWith(SubscriptionDisposables);

            // The string parameter is ignored: DoCheckoutCheckIn picks check-in or check-out from
            // the current CheckedIn value.
            Checkin = ReactiveCommand.CreateFromTask<string>(async _ =>
            {
                await DoCheckoutCheckIn();
            });
            Checkin.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true);
            }).DisposeWith(SubscriptionDisposables);

            // Receives the key of the tapped menu entry and passes it to NavigateTo.
            MenuItem = ReactiveCommand.CreateFromTask<string>(async p =>
            {
                await NavigateTo(p);
            });
            MenuItem.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true);
            }).DisposeWith(SubscriptionDisposables);

            // Reapplies every non-null profile published by user settings on the main thread
            // scheduler, so the bound properties are set from the UI thread.
            _userSettings.Profile.Where(p => p != null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(async p =>
            {
                if (p != null)
                {
                    _profile = p;
                    await HandleProfileChangedAsync();
                }
            }).DisposeWith(SubscriptionDisposables);
        }

        /// <summary>
        /// Downloads the emergency list only when the server's version stamp differs from the
        /// stored one, so an unchanged stamp costs a single request. Before saving, each entry's
        /// DisplayName is set to its Name. A new list is then stored as JSON in settings, its stamp
        /// is stored in settings, and the list is put in the in-memory cache.
        /// </summary>
        private async Task GetEmergencyNumbers()
        {
            try
            {
                string latestTimestamp = await _incidentApiService.GetEmergencyLatestVersion();
                string existingTimestamp = _userSettings.EmergencyLatestVersion;
                if (latestTimestamp != existingTimestamp)
                {
                    var countryEmergencies = (await _incidentApiService.GetEmergencyList()).ToList();
                    countryEmergencies.ForEach(i => i.DisplayName = i.Name);
                    var serializedList = JsonConvert.SerializeObject(countryEmergencies);
                    _userSettings.EmergencyListByCountries = serializedList;
                    _userSettings.EmergencyLatestVersion = latestTimestamp.Trim();
                    _cacheService.SetCountryEmergencies(countryEmergencies);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported but not rethrown, so LoadProfile goes on to its next step.
                await HandleException(ex);
            }
        }

        /// <summary>
        /// Stores the command center number from the API in settings on every call, with no version
        /// check. A failure is reported and leaves the stored number as it was.
        /// </summary>
        private async Task GetCustomEmergencyNumber()
        {
            try
            {
                var commandCenterPhoneNumber = await _incidentApiService.GetEmergencyNumber();
                _userSettings.CommandCenter = commandCenterPhoneNumber;
            }
            catch (Exception ex)
            {
                await HandleException(ex);
            }
        }

        /// <summary>
        /// Fetches the profile from the API and saves it to user settings. On failure it reports
        /// the exception and returns null, so callers must treat null as "no fresh profile".
        /// </summary>
        public async Task<Profile> GetProfile()
        {
            Exception exception = null;
            Profile profile = null;
            try
            {

                profile = await _apiService.GetProfileAsync();
                //fire a Save to _userSettings
                _userSettings.SetProfile(profile);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception != null)
            {
                await HandleException(exception);
            }
            return profile;
        }


        /// <summary>
        /// Recomputes every menu flag from _profile. Example: a checked-in profile with an empty
        /// City and State "TX" yields LocationCityState "TX", while City "Austin" yields "Austin,
        /// TX".
        /// </summary>
        public async Task HandleProfileChangedAsync()
        {

            //we need to handle the case where Profile is null! (network error)
            if (_profile == null)
            {
                await GetProfile();
                // If _profile is still null after the fetch attempt, every feature flag is
                // cleared, and CheckedIn and LocationCityState keep their previous values.
                if (_profile == null)
                {
                    //populate All Checkin/View fields to False
                    CanViewLookout = CanViewSOS
                         = CanViewNotifications
                         = CanViewReports
                         = CanCheckin
                         = false;
                    return;
                }
            }

            // Each flag mirrors one feature of the profile; a feature the profile lacks sets its
            // flag to false.
            CanCheckin = _profile.HasFeature(Feature.Checkin);
            CanViewReports = _profile.HasFeature(Feature.Reports);
            CanViewNotifications = _profile.HasFeature(Feature.Notifications);
            CanViewLookout = _profile.HasFeature(Feature.Lookout);
            CanViewSOS = _profile.HasFeature(Feature.SOS);

            // The location text is filled only while the user is checked in. Otherwise it is reset
            // to empty, so no earlier address remains after check-out.
            if (_profile.IsCheckedIn())
            {
                var address = _profile.GetCheckinAddress();
                LocationCityState = string.IsNullOrEmpty(address.City) ? address.State : $"{address.City}, {address.State}";
            }
            else
            {
                LocationCityState = string.Empty;
            }
            CheckedIn = _profile.IsCheckedIn();
        }

        /// <summary>
        /// Backing field of the menu navigation command. It is assigned only in
        /// RegisterObservables, through the private setter that raises a change notification.
        /// </summary>
        ReactiveCommand<string, Unit> _MenuItem;
        public ReactiveCommand<string, Unit> MenuItem
        {
            get => _MenuItem;
            private set => this.RaiseAndSetIfChanged(ref _MenuItem, value);
        }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _Logout;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Logout
        {
            get => _Logout;
            private set => this.RaiseAndSetIfChanged(ref _Logout, value);
        }


        ReactiveCommand<string, Unit> _Checkin;

        public ReactiveCommand<string, Unit> Checkin
        {
            get => _Checkin;
            private set => this.RaiseAndSetIfChanged(ref _Checkin, value);
        }

        /// <summary>
        /// Created in RegisterObservables; its output is a Profile, or null when the API fetch
        /// failed.
        /// </summary>
        public ReactiveCommand<Unit, Profile> LoadProfile { get; set; }


        string _ButtonParameter;
        public string ButtonParameter
        {
            get => _ButtonParameter;
            set => this.RaiseAndSetIfChanged(ref _ButtonParameter, value);
        }

        bool _CheckedIn;
        /// <summary>
        /// Holds the profile's checked-in state as of the last HandleProfileChangedAsync run, and
        /// DoCheckoutCheckIn uses it to choose the route.
        /// </summary>
        public bool CheckedIn
        {
            get => _CheckedIn;
            set => this.RaiseAndSetIfChanged(ref _CheckedIn, value);
        }

        /// <summary>
        /// Reads the Checkin feature from _profile, so a profile must already be set. With that
        /// feature it navigates to "checkout" when CheckedIn is true and to "checkin" otherwise,
        /// and tracks the tap once navigation completes. Without the feature it shows a permission
        /// alert instead.
        /// </summary>
        private async Task DoCheckoutCheckIn()
        {
            if (_profile.HasFeature(Feature.Checkin))
            {
                if (!CheckedIn)
                {
                    await Navigate("checkin");
                    _tracker.TrackEvent("Tap checkin");
                }
                else
                {
                    await Navigate("checkout");
                    _tracker.TrackEvent("Tap checkout");
                }
            }
            else
            {
                await DisplayAlert(Resources.Strings.checkout_permission_message, Resources.Strings.checkout_permission_title);
            }
        }

        /// <summary>
        /// "support" and "about" open the configured external URLs in the browser. Any other value,
        /// null included, is treated as an in-app route and navigated to with resetDetail: true.
        /// </summary>
        private async Task NavigateTo(string p)
        {
            if ("support".Equals(p))
            {
                await _openBrowserService.Open(Core.Config.SupportUrl);
                _tracker.TrackEvent("Tap open support page in browser");
            }
            else if ("about".Equals(p))
            {
                await _openBrowserService.Open(Core.Config.AboutUrl);
                _tracker.TrackEvent("Tap open about page in browser");
            }
            else
            {
                await Navigate(p, resetDetail: true);
            }
        }

        string _LocationCityState;
        /// <summary>
        /// City and state of the check-in address, or empty when the user is not checked in.
        /// </summary>
        public string LocationCityState
        {
            get => _LocationCityState;
            set => this.RaiseAndSetIfChanged(ref _LocationCityState, value);
        }

        bool _CanCheckin;
        /// <summary>
        /// Feature flags like this one are set by HandleProfileChangedAsync, and all of them are
        /// false when no profile could be obtained.
        /// </summary>
        public bool CanCheckin
        {
            get => _CanCheckin;
            set => this.RaiseAndSetIfChanged(ref _CanCheckin, value);
        }

        bool _CanViewNotifications;
        public bool CanViewNotifications
        {
            get => _CanViewNotifications;
            set => this.RaiseAndSetIfChanged(ref _CanViewNotifications, value);
        }

        bool _CanViewReports;
        public bool CanViewReports
        {
            get => _CanViewReports;
            set => this.RaiseAndSetIfChanged(ref _CanViewReports, value);
        }

        bool _CanViewLookout;
        public bool CanViewLookout
        {
            get => _CanViewLookout;
            set => this.RaiseAndSetIfChanged(ref _CanViewLookout, value);
        }

        bool _CanViewSOS;
        public bool CanViewSOS
        {
            get => _CanViewSOS;
            set => this.RaiseAndSetIfChanged(ref _CanViewSOS, value);
        }


        /// <summary>
        /// Current profile, shared by the load command, the settings stream and the check-in
        /// action; it stays null until one of the profile sources supplies a value.
        /// </summary>
        Profile _profile;
    }
}
