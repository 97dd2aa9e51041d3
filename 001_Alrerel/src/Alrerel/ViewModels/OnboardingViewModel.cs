/*
 * Runs a three-step onboarding flow, where ShowStep1, ShowStep2 and ShowStep3 hold which step is
 * visible. LoadCommand should run before Step1, because it sets ShouldPromptForLocation when
 * location permission is not yet granted. Step1 uses that flag together with ShouldPromptForPush
 * to pick the next step or to go straight to login. Step2 registers for push and moves on to step
 * 3. Step3 requests location permission, tracks the outcome, marks onboarding as viewed and
 * navigates to login.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ReactiveUI;
using Alrerel.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Alrerel.Core.Interfaces;
using Alrerel.Core;

namespace Alrerel.ViewModels
{
    public class OnboardingViewModel : BaseViewModel
    {
        readonly IPushService _pushService;
        readonly IPermissions _permissions;
        readonly IUserSettings _userSettings;
        readonly ILocationService _locationService;

        public OnboardingViewModel(ITracker tracker, INavigationService navigationService,
            IPushService pushService, IPermissions permissions, IUserSettings userSettings, ILocationService locationService) : base(tracker, navigationService)
        {
            _pushService = pushService;
            _permissions = permissions;
            _userSettings = userSettings;
            _locationService = locationService;

            // The flow starts on the first step, with the other two hidden.
            ShowStep1 = true;
            ShowStep2 = false;
            ShowStep3 = false;

            LoadCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // This only ever sets the flag to true; a granted permission leaves
                // ShouldPromptForLocation at its current value.
                var status = await _permissions.CheckPermissionStatusAsync<LocationPermission>();
                if(status != PermissionStatus.Granted)
                {
                    ShouldPromptForLocation = true;
                }
            });

            LoadCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true);
            });


            // Example: with ShouldPromptForPush false and ShouldPromptForLocation true, step 2
            // stays hidden and step 3 is shown. With both false, onboarding is marked viewed and
            // the user goes straight to login.
            Step1 = ReactiveCommand.CreateFromTask(async () =>
            {
                ShowStep1 = false;
                ShowStep2 = ShouldPromptForPush;
                if(!ShowStep2) ShowStep3 = ShouldPromptForLocation;
                if (!_ShouldPromptForPush && !ShouldPromptForLocation)
                {
                    userSettings.OnboardingViewed = true;
                    await Navigate("login", null, false, true, false);
                }
            });
            Step1.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true);
            });

            Step2 = ReactiveCommand.CreateFromTask(async () =>
            {
                // Step 3 is shown once push registration finishes, whether or not a location
                // prompt is needed.
                await _pushService.RegisterForPush();
                ShowStep1 = false;
                ShowStep2 = false;
                ShowStep3 = true;
            });

            Step2.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex,false, true);
            });


            Step3 = ReactiveCommand.CreateFromTask(async () =>
            {
                // Onboarding is marked viewed and login follows whatever the answer; only the
                // tracked event records whether permission was granted.
                var granted = await _locationService.RequestLocationPermissionsAsync();
                _tracker.TrackEvent("App Location permission check", new Dictionary<string, string> { { "Location_permission_status", granted.ToString() } });
                userSettings.OnboardingViewed = true;
                await Navigate("login", null, false, true, false);
            });
            Step3.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, false, true);
            });
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Step1 { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Step2 { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Step3 { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LoadCommand { get; set; }

        private bool _ShowStep1;
        public bool ShowStep1
        {
            get => _ShowStep1;
            set => this.RaiseAndSetIfChanged(ref _ShowStep1, value);
        }


        private bool _ShowStep2;
        public bool ShowStep2
        {
            get => _ShowStep2;
            set => this.RaiseAndSetIfChanged(ref _ShowStep2, value);
        }


        private bool _ShowStep3;
        public bool ShowStep3
        {
            get => _ShowStep3;
            set => this.RaiseAndSetIfChanged(ref _ShowStep3, value);
        }

        private bool _ShouldPromptForLocation;
        public bool ShouldPromptForLocation
        {
            get => _ShouldPromptForLocation;
            set => this.RaiseAndSetIfChanged(ref _ShouldPromptForLocation, value);
        }

        private bool _ShouldPromptForPush;
        /// <summary>
        /// Step1 reads this to decide whether to show the push step, but nothing in this class sets
        /// it, so its value comes from outside callers.
        /// </summary>
        public bool ShouldPromptForPush
        {
            get => _ShouldPromptForPush;
            set => this.RaiseAndSetIfChanged(ref _ShouldPromptForPush, value);
        }
    }
}
