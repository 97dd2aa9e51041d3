/*
 * Builds the application's object graph. One abstract root creates the shared services lazily,
 * registers them with the Splat locator, and maps navigation route names to page and view-model
 * factories. Each service sits in a Lazy field whose factory runs on the first Value read, so the
 * constructor builds only the Config and two HttpClients and otherwise just wires delegates.
 * Derived classes supply the device-specific pieces through the abstract Create methods, which
 * those factories call on demand. Callers get services through the Resolve methods, CreatePage or
 * the locator, and the Resolve methods and locator hand out one shared instance per service, audio
 * streams excepted.
 */
using System;
using System.Net.Http;
using System.Threading;
using ModernHttpClient;
using Alrerel.AudioRecorder;
using Alrerel.Core;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.Lookouts;
using Alrerel.Notifications;
using Alrerel.Reports;
using Alrerel.Services;
using Alrerel.Settings;
using Alrerel.Sos;
using Alrerel.UI.Pages;
using Alrerel.ViewModels;
using Plugin.Geolocator;
using Plugin.Messaging;
using Plugin.Permissions;
using Acr.Settings;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Acr.UserDialogs;
using Alrerel.Helpers;

namespace Alrerel
{
    /// <summary>
    /// Derived classes must implement the abstract factories. Constructing an instance also
    /// registers its services into the process-wide Splat locator, as a side effect of the
    /// constructor.
    /// </summary>
    public abstract class CompositionRoot
    {
        /// <summary>
        /// Each Lazy below uses the default Lazy&lt;T&gt; constructor, so its factory runs at most
        /// once, on the first Value read, with thread-safe publication. A factory that throws has
        /// its exception cached and rethrown on every later read.
        /// </summary>
        protected readonly Lazy<App> app;
        protected readonly Lazy<IApiService> apiService;
        protected readonly Lazy<IIncidentApiService> incidentService;
        protected readonly Lazy<IAudioPlayer> audioPlayer;
        protected readonly Lazy<IPushService> pushService;
        protected readonly Lazy<ITracker> tracker;
        protected readonly Lazy<ISyncManager> syncManager;
        protected readonly Lazy<INavigationService> navigationService;
        protected readonly Lazy<ILocationService> locationService;
        protected readonly Lazy<IOpenBrowser> openBrowserService;
        protected readonly Lazy<IDeviceService> deviceService;
        protected readonly Lazy<IPlacesService> placesService;
        protected readonly Lazy<ISettings> settings;
        /// <summary>
        /// Filled from the locator rather than built here, so it holds the same UserSettings that
        /// the Splat registration in the constructor produces.
        /// </summary>
        protected readonly Lazy<IUserSettings> userSettings;
        protected readonly Lazy<ILocalize> localize;
        protected readonly Lazy<ICountryService> countryService;
        protected readonly Lazy<IAppState> appState;
        protected readonly Lazy<ICacheService> cacheService;
        protected readonly Lazy<IPhoneCallStatus> phoneCallStatus;
        protected readonly Lazy<ICameraService> cameraService;
        protected readonly Lazy<ITokenHandler> tokenHandler;
        protected readonly Lazy<IJailbreakDetectorService> jailbreakDetectorService;
        protected readonly Lazy<ILogsFileService> logsFileService;
        /// <summary>
        /// Two clients share the one handler created in the constructor; the main client goes to
        /// ApiService and the incident client to IncidentApiService.
        /// </summary>
        private HttpClient _httpClientMain;
        private HttpClient _httpClientIncident;

        /// <summary>
        /// Read only when the api and incident services are first resolved, so replacing Config or
        /// its URLs has an effect only if done before either service's Lazy is evaluated.
        /// </summary>
        public Config Config { get; set; }

        protected CompositionRoot()
        {
            Config = new Config();
            // One handler is built and handed to both HttpClients below, so both share its
            // settings: response caching is off and the handler timeout is five minutes, the same
            // as each client's own Timeout.
            var httpClientHandler = new NativeMessageHandler(false, new TLSConfig { DangerousAcceptAnyServerCertificateValidator = false }, null, null)
            {
                DisableCaching = true,
                Timeout = TimeSpan.FromMinutes(5)
            };
            _httpClientMain = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(5)
            };
            _httpClientIncident = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMinutes(5)
            };

            // Only delegates are stored here and nothing runs yet. The lambdas capture this, so a
            // factory may read any other Lazy field whatever the assignment order. The one limit
            // is that a chain of Value reads must not loop back into a Lazy that is still being
            // created, which makes Lazy throw InvalidOperationException.
            app = new Lazy<App>(() => CreateApp());
            cacheService = new Lazy<ICacheService>(() => new CacheService());
            tracker = new Lazy<ITracker>(() => CreateTracker());
            syncManager = new Lazy<ISyncManager>(() => CreateSyncManager());
            apiService = new Lazy<IApiService>(() => CreateApiService());
            incidentService = new Lazy<IIncidentApiService>(() => CreateIIncidentApiService());
            audioPlayer = new Lazy<IAudioPlayer>(() => CreateAudioPlayer());
            pushService = new Lazy<IPushService>(() => CreatePushService());
            navigationService = new Lazy<INavigationService>(() => CreateNavigationService());
            openBrowserService = new Lazy<IOpenBrowser>(() => CreateOpenBrowser());
            deviceService = new Lazy<IDeviceService>(() => CreateDeviceService());
            locationService = new Lazy<ILocationService>(() => CreateLocationService());
            placesService = new Lazy<IPlacesService>(() => CreatePlacesService());
            settings = new Lazy<ISettings>(() => CreateSettings());
            userSettings = new Lazy<IUserSettings>(() => CreateUserSettings());
            localize = new Lazy<ILocalize>(() => CreateLocalize());
            logsFileService = new Lazy<ILogsFileService>(() => CreateLogsFileService());
            // Reading this Value first resolves userSettings and cacheService, so the country
            // service gets the shared instances of both.
            countryService = new Lazy<ICountryService>(() => new CountryService(userSettings.Value, cacheService.Value));
            appState = new Lazy<IAppState>(() => new AppState());
            phoneCallStatus = new Lazy<IPhoneCallStatus>(() => CreatePhoneCallStatusManager());
            cameraService = new Lazy<ICameraService>(() => CreateCameraService());
            // TokenHandler needs navigationService.Value, while several view-model factories in
            // CreateNavigationService read tokenHandler.Value. This works only because those
            // factories run when a page is created, after navigationService has finished building.
            tokenHandler = new Lazy<ITokenHandler>(() => new TokenHandler(apiService.Value, tracker.Value, userSettings.Value, UserDialogs.Instance, navigationService.Value));
            jailbreakDetectorService = new Lazy<IJailbreakDetectorService>(() => CreateJailbreakDetectorService());

            // IUserSettings is registered straight against Splat rather than through the
            // userSettings field. That field reads it back from the locator, so both paths yield
            // one UserSettings, whose IAccountStore is looked up when it is first resolved.
            Locator.CurrentMutable.RegisterLazySingleton(() => new UserSettings(settings.Value, Locator.Current.GetService<IAccountStore>()), typeof(IUserSettings));
            // Each registration wraps a Lazy's Value, so a Splat lookup and the matching field
            // give the same object. The registered type is the generic argument inferred from the
            // lambda's return type, ISyncManager here.
            Locator.CurrentMutable.RegisterLazySingleton(() => syncManager.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => apiService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => incidentService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => audioPlayer.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => tracker.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => pushService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => cameraService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => deviceService.Value);
            // Plugin singletons are registered under their property types so view models resolved
            // through Splat get the same instances that the route factories pass in directly.
            Locator.CurrentMutable.RegisterLazySingleton(() => UserDialogs.Instance);
            Locator.CurrentMutable.RegisterLazySingleton(() => CrossGeolocator.Current);
            Locator.CurrentMutable.RegisterLazySingleton(() => navigationService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => locationService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => localize.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => countryService.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => appState.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => tokenHandler.Value);
            Locator.CurrentMutable.RegisterLazySingleton(() => logsFileService.Value);
            // Register rather than RegisterLazySingleton: every IAudioStream lookup calls
            // CreateAudioStream again and gets a new stream at 44100 samples per second instead of
            // a shared one.
            Locator.CurrentMutable.Register(() => CreateAudioStream(44100));
        }

        private App CreateApp()
        {
            return new App();
        }

        /// <summary>
        /// Only looks the service up, so an ISettings must be in the locator before settings.Value
        /// is first read. Splat's GetService returns null for an unregistered type, and that null
        /// would pass into UserSettings.
        /// </summary>
        private ISettings CreateSettings()
        {
            return Locator.Current.GetService<ISettings>();
        }

        /// <summary>
        /// Resolves the lazy singleton registered in the constructor, so the first call also
        /// triggers settings.Value and the IAccountStore lookup.
        /// </summary>
        private IUserSettings CreateUserSettings()
        {
            return Locator.Current.GetService<IUserSettings>();
        }

        private IApiService CreateApiService()
        {
            // The token is passed as a delegate, so it is read when ApiService invokes it rather
            // than fixed when the service is built. CreateUserSettings returns the locator
            // singleton, the same object as userSettings.Value. Resolving this service builds the
            // tracker first.
            return new ApiService(Config.BaseUrl, () => IdentityContext.Instance.GetToken(), _httpClientMain, CreateUserSettings(), tracker.Value);
        }

        private ILogsFileService CreateLogsFileService()
        {
           return new LogsFileService();
        }

        private IIncidentApiService CreateIIncidentApiService()
        {
            // Reading syncManager.Value here forces CreateSyncManager before the incident service
            // exists. The service gets its own HttpClient and its own base URL from Config, and
            // the same token delegate as ApiService.
            return new IncidentApiService(Config.IncidentServiceBaseUrl, syncManager.Value, () => IdentityContext.Instance.GetToken(), _httpClientIncident, CreateUserSettings());
        }

        private INavigationService CreateNavigationService()
        {
            // GetNavigation is passed as a method group, so App.Instance is looked up whenever the
            // service needs navigation rather than once here. Work is split between the task pool
            // and main thread schedulers given here.
            var service = new NavigationService(tracker.Value, RxApp.TaskpoolScheduler, RxApp.MainThreadScheduler, GetNavigation);

            // Each route name maps to a page factory and a view-model factory. The view-model
            // lambdas read navigationService.Value, which works because they run only after this
            // method has returned and the Lazy holds the service. Calling one from inside this
            // method would re-enter the Lazy and throw.
            service.RegisterView("login", () => new LoginPage(), () => new LoginViewModel(tracker.Value, navigationService.Value, apiService.Value, userSettings.Value, UserDialogs.Instance, pushService.Value, deviceService.Value, localize.Value, countryService.Value, jailbreakDetectorService.Value, logsFileService.Value));
            service.RegisterView("chooseaccount", () => new ChooseAccountPage(), () => new ChooseAccountViewModel(tracker.Value, navigationService.Value, userSettings.Value, pushService.Value));
            service.RegisterView("inbox", () => new InboxPage(), () => new InboxViewModel(tracker.Value, navigationService.Value, apiService.Value, tokenHandler.Value));
            service.RegisterView("settings", () => new SettingsPage(), () => new SettingsViewModel(tracker.Value, navigationService.Value, apiService.Value, deviceService.Value, pushService.Value, UserDialogs.Instance, userSettings.Value, openBrowserService.Value, tokenHandler.Value, logsFileService.Value));
            service.RegisterView("start", () => new OnboardingPage(), () => new OnboardingViewModel(tracker.Value, navigationService.Value, pushService.Value, CrossPermissions.Current, userSettings.Value, locationService.Value));
            service.RegisterView("menu", () => new MenuPage(), () => new MenuViewModel(tracker.Value, navigationService.Value, apiService.Value, incidentService.Value, openBrowserService.Value, UserDialogs.Instance, CrossPermissions.Current, deviceService.Value, userSettings.Value, cacheService.Value, tokenHandler.Value, pushService.Value));
            // The main route builds its page through CreateMainPage, which in turn creates the
            // menu and inbox routes, so those two registrations must exist before main is
            // navigated to.
            service.RegisterView("main", () => CreateMainPage(), () => new MainViewModel(tracker.Value, navigationService.Value, tokenHandler.Value, userSettings.Value, deviceService.Value));
            service.RegisterView("recipientnotification", () => new NotificationPage(), () => new NotificationViewModel(tracker.Value, navigationService.Value, apiService.Value, UserDialogs.Instance, deviceService.Value, userSettings.Value, CrossPermissions.Current, CrossGeolocator.Current));
            service.RegisterView("notificationsettings", () => new NotificationSettingsPage(), () => new NotificationSettingsViewModel(tracker.Value, navigationService.Value, pushService.Value, deviceService.Value, userSettings.Value));
            service.RegisterView("checkin", () => new CheckinMapPage(), () => new CheckinMapViewModel(tracker.Value, navigationService.Value, apiService.Value, CrossGeolocator.Current, CrossPermissions.Current, UserDialogs.Instance, deviceService.Value));
            service.RegisterView("checkinduration", () => new CheckinDurationPage(), () => new CheckinDurationViewModel(tracker.Value, navigationService.Value, apiService.Value, userSettings.Value, UserDialogs.Instance));
            service.RegisterView("checkout", () => new CheckoutPage(), () => new CheckoutViewModel(tracker.Value, navigationService.Value, apiService.Value, userSettings.Value, placesService.Value, null));
            service.RegisterView("lookout", () => new LookoutMapPage(), () => new LookoutMapViewModel(tracker.Value, navigationService.Value, apiService.Value, CrossGeolocator.Current, CrossPermissions.Current, UserDialogs.Instance, deviceService.Value));
            service.RegisterView("lookoutdetail", () => new LookoutDetailPage(), () => new LookoutDetailViewModel(tracker.Value, navigationService.Value, apiService.Value, userSettings.Value, UserDialogs.Instance, CrossPermissions.Current, cameraService.Value, deviceService.Value));
            service.RegisterView("lookoutconfirmation", () => new LookoutConfirmationPage(), () => new LookoutConfirmationViewModel(tracker.Value, navigationService.Value, incidentService.Value, userSettings.Value, UserDialogs.Instance));
            service.RegisterView("lookoutincidents", () => new LookoutIncidentListPage(), () => new LookoutIncidentListViewModel(userSettings.Value, tracker.Value, navigationService.Value, UserDialogs.Instance, incidentService.Value));
            service.RegisterView("lookoutconfirmationreadonly", () => new LookoutConfirmationReadOnlyPage(), () => new LookoutConfirmationReadOnlyViewModel(tracker.Value, navigationService.Value, incidentService.Value, userSettings.Value, UserDialogs.Instance));
            service.RegisterView("sos", () => new SosPage(), () => new SosViewModel(tracker.Value, navigationService.Value, apiService.Value, incidentService.Value, userSettings.Value, CrossGeolocator.Current, CrossPermissions.Current, UserDialogs.Instance, deviceService.Value, countryService.Value, phoneCallStatus.Value));
            service.RegisterView("notifications", () => new Alrerel.Notifications.NotificationListPage(), () => new Alrerel.Notifications.NotificationListViewModel(null, null, null, null, null));
            service.RegisterView("notificationdetail", () => new Alrerel.Notifications.NotificationDetailPage(), () => new Alrerel.Notifications.NotificationDetailViewModel(null, null, null, null, null));
            service.RegisterView("notificationedit", () => new Alrerel.Notifications.NotificationEditPage(), () => new Alrerel.Notifications.NotificationEditViewModel(null, null, null, null, null, null));
            service.RegisterView("notificationdivision", () => new Alrerel.Notifications.NotificationDivisionPage(), () => new Alrerel.Notifications.NotificationDivisionViewModel(null, null, null, null, null));
            service.RegisterView("notificationeditrecipients", () => new Alrerel.Notifications.NotificationEditRecipientsPage(), () => new Alrerel.Notifications.NotificationEditRecipientsViewModel(null, null, null, null, null));
            service.RegisterView("notificationcustomizelanguage", () => new Alrerel.Notifications.NotificationCustomizeLanguagePage(), () => new Alrerel.Notifications.NotificationCustomizeLanguageViewModel(null, null, null, null, null));
            service.RegisterView("notificationeditdetails", () => new Alrerel.Notifications.NotificationEditDetailsPage(), () => new Alrerel.Notifications.NotificationEditDetailsViewModel(null, null, null, null, null));
            service.RegisterView("notificationeditinitiatorforms", () => new Alrerel.Notifications.NotificationEditInitiatorFormsPage(), () => new Alrerel.Notifications.NotificationEditInitiatorFormsViewModel(null, null, null, null, null));
            service.RegisterView("notificationeditdevicepriorities", () => new Alrerel.Notifications.NotificationEditDevicePrioritiesPage(), () => new Alrerel.Notifications.NotificationEditDevicePrioritiesViewModel(null, null, null, null, null));
            service.RegisterView("notificationeditextendedoptions", () => new Alrerel.Notifications.NotificationEditExtendedOptionsPage(), () => new Alrerel.Notifications.NotificationEditExtendedOptionsViewModel(null, null, null, null, null));
            service.RegisterView("notificationeditresponseoption", () => new Alrerel.Notifications.NotificationEditResponseOptionPage(), () => new Alrerel.Notifications.NotificationEditResponseOptionViewModel(null, null, null));
            service.RegisterView("recordaudio", () => new Alrerel.Notifications.RecordAudioPage(), () => new Alrerel.Notifications.RecordAudioViewModel(null, null, null, null, null, null));
            service.RegisterView("playaudio", () => new Alrerel.Notifications.PlayAudioPage(), () => new Alrerel.Notifications.PlayAudioViewModel(null, null, null, null, null, null));
            service.RegisterView("notificationinitiatordetail", () => new Alrerel.Notifications.NotificationInitiatorFormPage(), () => new Alrerel.Notifications.NotificationInitiatorFormViewModel(null, null, null, null));
            service.RegisterView("notificationinitiatoradditionalrecipients", () => new Alrerel.Notifications.NotificationInitiatorAdditionalRecipientsPage(), () => new Alrerel.Notifications.NotificationInitiatorAdditionalRecipientsViewModel(null, null, null));
            service.RegisterView("notificationinitiatorcomfirmation", () => new Alrerel.Notifications.NotificationInitiatorConfirmationPage(), () => new Alrerel.Notifications.NotificationInitiatorConfirmationViewModel(null, null, null, null, null));
            service.RegisterView("recipientdetail", () => new Alrerel.Recipients.RecipientDetailPage(), () => new Alrerel.Recipients.RecipientDetailViewModel(null, null, null, null));
            service.RegisterView("addnewrecipients", () => new Alrerel.Recipients.AddNewRecipientsPage(), () => new Alrerel.Recipients.AddNewRecipientsViewModel(null, null, null, null));
            service.RegisterView("recipientsingroup", () => new Alrerel.Recipients.RecipientsInGroupListPage(), () => new Alrerel.Recipients.RecipientsInGroupListViewModel(null, null, null, null));
            service.RegisterView("reports", () => new Alrerel.Reports.ReportsListPage(), () => new Alrerel.Reports.ReportsListViewModel(null, null, null));
            service.RegisterView("reportdetail", () => new Alrerel.Reports.ReportDetailPage(), () => new Alrerel.Reports.ReportDetailViewModel(null, null, null, null));
            service.RegisterView("groupreportdetail", () => new Alrerel.Reports.GroupReportDetailPage(), () => new Alrerel.Reports.GroupReportDetailViewModel(null, null, null));
            service.RegisterView("reportresponselist", () => new Alrerel.Reports.ReportResponseListPage(), () => new Alrerel.Reports.ReportResponseListViewModel(null, null, null, null));

            return service;
        }

        /// <summary>
        /// Used as the navigation delegate for NavigationService. It defers to App.Instance on each
        /// call, so it returns whatever navigation the current App exposes.
        /// </summary>
        public INavigation GetNavigation()
        {
            return App.Instance.GetNavigation();
        }

        /// <summary>
        /// Asks the navigation service for the view registered under path. The as-cast yields null
        /// instead of throwing when that view is not a Xamarin.Forms Page.
        /// </summary>
        public Page CreatePage(string path)
        {
            return navigationService.Value.CreateView(path) as Page;
        }

        /// <summary>
        /// Composes the main shell: the menu route fills the flyout and the inbox route, wrapped in
        /// a MainNavigationPage, becomes the detail. The initializer runs inside the using block,
        /// so the PerfLogger timing spans both CreatePage calls and ends when the block is left on
        /// return.
        /// </summary>
        public IViewFor CreateMainPage()
        {
            using (new PerfLogger("create main page", ""))
            {
                return new Alrerel.UI.Pages.MainPage
                {
                    Flyout = CreatePage("menu"),
                    Detail = new Alrerel.UI.Pages.MainNavigationPage(CreatePage("inbox"), false)
                };
            }
        }

        /// <summary>
        /// Derived classes fill in the abstract factories below. Those wired to Lazy fields run at
        /// most once per root, while CreateAudioStream runs on every IAudioStream lookup.
        /// </summary>
        protected abstract IPushService CreatePushService();

        protected abstract ICameraService CreateCameraService();

        protected abstract ITracker CreateTracker();

        protected abstract IOpenBrowser CreateOpenBrowser();

        protected abstract IDeviceService CreateDeviceService();

        protected abstract ILocationService CreateLocationService();

        protected abstract IPlacesService CreatePlacesService();

        protected abstract ILocalize CreateLocalize();

        /// <summary>
        /// Default used by the phoneCallStatus Lazy. A subclass overriding it changes the instance
        /// the SOS view model and ResolvePhoneCallStatus receive.
        /// </summary>
        protected virtual IPhoneCallStatus CreatePhoneCallStatusManager()
        {
            return new BasePhoneCallStatusManager();
        }

        protected abstract IAudioPlayer CreateAudioPlayer();

        protected abstract HttpClientHandler CreateHttpHandler();

        protected abstract IAudioStream CreateAudioStream(int sampleRate);

        protected abstract IJailbreakDetectorService CreateJailbreakDetectorService();

        /// <summary>
        /// Reached both through the locator registration and through CreateIIncidentApiService; the
        /// Lazy makes both share one sync manager.
        /// </summary>
        protected abstract ISyncManager CreateSyncManager();

        /// <summary>
        /// Each Resolve method forces the matching Lazy, so a first call can build a whole chain.
        /// For example, ResolveApiService first creates the tracker and the UserSettings with its
        /// ISettings lookup, then the ApiService. Later calls return the cached instance.
        /// </summary>
        public App ResolveApp()
        {
            return app.Value;
        }

        public ITracker ResolveTracker()
        {
            return tracker.Value;
        }

        public IApiService ResolveApiService()
        {
            return apiService.Value;
        }

        public IAudioPlayer ResolveAudioPlayer()
        {
            return audioPlayer.Value;
        }

        public IDeviceService ResolveDeviceService()
        {
            return deviceService.Value;
        }

        /// <summary>
        /// Returns the locator-backed UserSettings, the same object handed to view models and to
        /// ApiService.
        /// </summary>
        public IUserSettings ResolveUserSettings()
        {
            return userSettings.Value;
        }

        public IPushService ResolvePushService()
        {
            return pushService.Value;
        }

        public INavigationService ResolveNavigationService()
        {
            return navigationService.Value;
        }

        public ILocalize ResolveLocalize()
        {
            return localize.Value;
        }

        public IPhoneCallStatus ResolvePhoneCallStatus()
        {
            return phoneCallStatus.Value;
        }

        public ISyncManager ResolveSyncManager()
        {
            return syncManager.Value;
        }

        public ITokenHandler ResolveTokenHandler()
        {
            return tokenHandler.Value;
        }

        /// <summary>
        /// Returns the same LogsFileService that the login and settings view models receive, since
        /// all of them read logsFileService.Value.
        /// </summary>
        public ILogsFileService ResolveLogService()
        {
            return logsFileService.Value;
        }
    }
}
