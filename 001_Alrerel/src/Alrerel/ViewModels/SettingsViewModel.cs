/*
 * Drives the settings screen. RegisterObservables reads the app version and the stored profile,
 * then builds one ReactiveCommand per user action, each wired to navigation, the browser, dialogs,
 * the token handler or the log-file service. Every command except Init sends its errors into
 * HandleException through ThrownExceptions. ReportProblem gathers logcat text and the
 * push-permission state, then closes Console.Error while the log-file service builds the report,
 * and restores the stream on both success and failure. Init counts the stored accounts, and each
 * run sets EnableAccountSelection and Initialized, which the view can bind to.
 */
using Alrerel.Core;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Services;
using Acr.UserDialogs;
using Alrerel.Resources;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Xamarin.Forms;
using IDeviceService = Alrerel.Interfaces.IDeviceService;

namespace Alrerel.ViewModels
{
    public class SettingsViewModel : BaseViewModel

    {
        private IApiService _apiService;
        private IDeviceService _deviceService;
        private IUserSettings _userSettings;
        private IPushService _pushService;
        private IUserDialogs _userDialogs;
        private IOpenBrowser _openBrowserService;
        private ITokenHandler _tokenHandler;
        private readonly ILogsFileService _logsFileService;
        /// <summary>
        /// Only stores the services. The commands, Version and Profile stay unset until
        /// RegisterObservables runs.
        /// </summary>
        public SettingsViewModel(
            ITracker tracker, 
            INavigationService navigationService,
            IApiService apiService, 
            IDeviceService deviceService,
            IPushService pushService,
            IUserDialogs userDialogs,
            IUserSettings userSettings,
            IOpenBrowser openBrowserService,
            ITokenHandler tokenHandler,
            ILogsFileService logsFileService
        ) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _deviceService = deviceService;
            _pushService = pushService;
            _userDialogs = userDialogs;
            _userSettings = userSettings;
            _openBrowserService = openBrowserService;
            _tokenHandler = tokenHandler;
            _logsFileService = logsFileService;
        }

        /// <summary>
        /// Must run before the view binds or executes any command, since every command property is
        /// null until here. Version and Profile are read once here, so later changes to them are
        /// not picked up unless this runs again.
        /// </summary>
        public override void RegisterObservables()
        {
            //Set up the version from the device class
            var deviceServiceVersion = _deviceService.GetVersion();
            // Keeps the text before the first '(', so "1.4.2 (310)" becomes "1.4.2 " with its
            // trailing space kept.
            Version = deviceServiceVersion.Substring(0, deviceServiceVersion.IndexOf('('));

            //Get the current profile
            this.Profile = _userSettings.GetProfile();

            this.ShowNotificationSettingsPage = ReactiveCommand.CreateFromTask(
            async () =>
            {
                await this.Navigate("notificationsettings");
            });
            // Subscribing to ThrownExceptions keeps a failed command from reaching ReactiveUI's
            // default exception handler. The same pattern follows each command below.
            this.ShowNotificationSettingsPage.ThrownExceptions.Subscribe(
            async ex =>
            {
                await this.HandleException(ex);
            });

            this.ShowTermsAndConditions = ReactiveCommand.CreateFromTask(
            async () =>
            {
                await _openBrowserService.Open(Config.TermsUrl);
                // The event is tracked only after Open completes, so a failed browser launch
                // records nothing.
                _tracker.TrackEvent("Tap open terms page in browser");
            });
            this.ShowTermsAndConditions.ThrownExceptions.Subscribe(
            async ex =>
            {
                await this.HandleException(ex);
            });

            this.ShowContactSupport = ReactiveCommand.CreateFromTask(
            async () =>
            {
                await this.DisplayAlert("", Strings.how_can_we_help, "OK", null, false, false, true, false);
                _tracker.TrackEvent("Tap open Show Support");
            });
            this.ShowContactSupport.ThrownExceptions.Subscribe(
            async ex =>
            {
                await this.HandleException(ex);
            });

                
            this.ReportProblem = ReactiveCommand.CreateFromTask(async () => 
            {
                try
                {
                    // Assigning through the Profile property raises a change notification, so the
                    // placeholder stays as the bound profile after the report. It also lets the
                    // catch block below read Profile.FullName.
                    this.Profile = this.Profile ?? new Profile
                    {
                        FirstName = "No Profile available",
                        Environment = this._userSettings.ActiveEnvironment
                    };
                    // The logcat text and the permission flag are gathered before Console.Error is
                    // closed, then passed to the log-file service together with the profile.
                    string logcatLogs = _tracker.FetchLogcatEntries();
                    bool result = await _pushService.IsPushNotificaitonsPermissionEnabled();                    
                    Console.Error.Close();
                    _logsFileService.ReportProblem(Profile, logcatLogs, result);
                    await DisplayAlert(Strings.report_problem_desc_text);
                    // Restores the streams only after the alert task completes.
                    _logsFileService.SetOutErrorStream();
                }
                catch (Exception crash)
                {
                    _logsFileService.SetOutErrorStream();
                    _tracker.TrackException(crash, 
                        new Dictionary<string, string> {{"CRASH", "Reported Problem Action"}, 
                            {"User", Profile.FullName}});
                }
            });
            this.ReportProblem.ThrownExceptions.Subscribe(
                async ex =>
                {
                    await this.HandleException(ex);
                });


            //choose accounts
            this.ShowChooseAccount = ReactiveCommand.CreateFromTask(
                async () =>
                {
                    await this.Navigate("chooseaccount");
                });
            this.ShowChooseAccount.ThrownExceptions.Subscribe(
            async ex =>
            {
                // Unlike the other commands, this one passes true as HandleException's second
                // argument.
                await this.HandleException(ex, true);
            });

            this.Logout = ReactiveCommand.CreateFromTask(async () =>
            {
                await _tokenHandler.Logout();
            });
            this.Logout.ThrownExceptions.Subscribe(
            async ex =>
            {
                await this.HandleException(ex);
            });
            
            // Produces true only when at least two accounts are stored. With a null list or a
            // single account it yields false; for example, one stored account gives false and
            // account selection stays disabled.
            this.Init = ReactiveCommand.Create<bool>(() =>
            {
                //check the validity of existing accounts
                var accounts = _userSettings.Accounts;
                if (accounts != null && accounts.Count() >= 2)
                                    return true;
                return false;
            });
            Observable.SubscribeOn(this.Init, RxApp.MainThreadScheduler);
            // Runs on each execution of Init. Initialized becomes true after the first run, and
            // EnableAccountSelection follows the latest account count.
            this.Init.Subscribe(loaded => {
                this.EnableAccountSelection = loaded;
                this.Initialized = true;
            });
        }
        public Profile Profile
        {
            get { return _Profile; }
            set { this.RaiseAndSetIfChanged(ref _Profile, value); }
        }
        public string ButtonText
        {
            get { return _ButtonText; }
            set { this.RaiseAndSetIfChanged(ref _ButtonText, value); }
        }
        public string Version
        {
            get { return _version; }
            set { this.RaiseAndSetIfChanged(ref _version, value); }
        }
        public bool EnableAccountSelection
        {
            get => _enableAccountSelection;
            set => this.RaiseAndSetIfChanged(ref _enableAccountSelection, value);
        }


        public ReactiveCommand<Unit, Unit> Logout { get; set; }
        public ReactiveCommand<Unit, Unit> ShowNotificationSettingsPage { get; set; }
        public ReactiveCommand<Unit, Unit> ShowTermsAndConditions { get; set; }
        public ReactiveCommand<Unit, Unit> ShowContactSupport { get; set; }
        public ReactiveCommand<Unit, Unit> ReportProblem { get; set; }
        public ReactiveCommand<Unit, Unit> ShowChooseAccount { get; set; }
        /// <summary>
        /// Has a private setter, unlike the other commands, so only this class can replace it.
        /// </summary>
        public ReactiveCommand<Unit, bool> Init { get; private set; }


        private Profile _Profile;
        private string _ButtonText;
        private string _version;
        private bool _enableAccountSelection;

        /// <summary>
        /// Stays false until Init has executed at least once.
        /// </summary>
        public bool Initialized
        {
            get => _initialized;
            set => this.RaiseAndSetIfChanged(ref _initialized, value);
        }

        private bool _initialized;
    }
}
