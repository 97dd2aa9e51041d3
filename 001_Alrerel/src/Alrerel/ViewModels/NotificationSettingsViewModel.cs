/*
 * Backs the notification settings screen. LoadSettings asks the push service whether notification
 * permission is granted, then turns that answer and the stored device-profile flag into a status
 * title, a status text and a profile message. RetryPushRegistration either asks for a new push
 * token when none is stored or re-registers the device with the active environment, and then
 * refreshes the profile message. LearnMore opens the device settings. Every command is created in
 * the constructor, so the view only has to execute LoadSettings to fill the screen.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using Alrerel.Interfaces;
using Alrerel.Core;
using Alrerel.Resources;

using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Alrerel.ViewModels
{
    public class NotificationSettingsViewModel : BaseViewModel
    {
        private IPushService _pushService;
        private IDeviceService _phoneService;
        private IUserSettings _userSettings;

        /// <summary>
        /// Starts false. LoadSettings sets it from user settings, and RetryPushRegistration sets it
        /// from the registration result.
        /// </summary>
        private bool _isPushProfileAdded;
        public bool IsPushProfileAdded
        {
            get => _isPushProfileAdded;
            set => this.RaiseAndSetIfChanged(ref _isPushProfileAdded, value);
        }
        private bool _pushNotificationEnabled;
        string _StatusTitle;
        public string StatusTitle
        {
            get => _StatusTitle;
            set => this.RaiseAndSetIfChanged(ref _StatusTitle, value);
        }
        string _StatusText;
        public string StatusText
        {
            get => _StatusText;
            set => this.RaiseAndSetIfChanged(ref _StatusText, value);
        }
        string _ProfileStatusText;
        public string ProfileStatusText
        {
            get => _ProfileStatusText;
            set => this.RaiseAndSetIfChanged(ref _ProfileStatusText, value);
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> LearnMore { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RetryPushRegistration { get; set; }
        public ReactiveCommand<System.Reactive.Unit, bool> LoadSettings { get; set; }  

        public bool PushNotificationEnabled
        {
            get => _pushNotificationEnabled;
            set => this.RaiseAndSetIfChanged(ref _pushNotificationEnabled, value);
        }


        public NotificationSettingsViewModel(ITracker tracker, INavigationService navigationService, IPushService pushService, IDeviceService phoneService, IUserSettings userSettings) : base(tracker, navigationService)
        {
            _pushService = pushService;
            _phoneService = phoneService;
            _userSettings = userSettings;

            // Opens the device settings and records the tap.
            LearnMore = ReactiveCommand.Create(() => DisplayLearnMore());

            LoadSettings = ReactiveCommand.CreateFromTask(async _ =>
             {
                 return  await _pushService.IsPushNotificaitonsPermissionEnabled();
             });

            // With no stored token it only asks for a token refresh and leaves IsPushProfileAdded
            // unchanged, so the profile message keeps its previous value. With a token, the
            // registration result replaces IsPushProfileAdded.
            RetryPushRegistration = ReactiveCommand.CreateFromTask(async () =>
            {
                if (string.IsNullOrEmpty(_userSettings.GetPushTokenOrDefault(true)))
                {
                    Helper.Log("Device Push Token is NULL");
                    pushService.RefreshPushToken();
                }
                else
                {
                    Helper.Log("Device Push Token is NOT NULL, retrying again.");
                    var registered = await pushService.RegisterAsync(_userSettings.ActiveEnvironment);
                    IsPushProfileAdded = registered;
                }
                UpdateStatusText();
            });
            // Exceptions from either retry branch are passed to HandleException instead of
            // reaching the caller.
            RetryPushRegistration.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));

            // Runs on each successful LoadSettings result. Example: permission enabled gives the
            // Strings.great title and the allowed text, while disabled gives Strings.uh_oh and the
            // disabled text.
            LoadSettings.Subscribe(enabled =>
            {
                PushNotificationEnabled = enabled;
                IsPushProfileAdded = _userSettings.IsDeviceProfileAdded;
                StatusTitle = PushNotificationEnabled ? Strings.great : Strings.uh_oh;
                StatusText = PushNotificationEnabled ? Strings.push_notifications_allowed : Strings.push_notifications_disabled;
                UpdateStatusText();
            });
        }

        /// <summary>
        /// The message depends only on IsPushProfileAdded, so this must run after that flag has
        /// been updated.
        /// </summary>
        private void UpdateStatusText()
        {
            ProfileStatusText = IsPushProfileAdded ? Strings.device_added_success : Strings.device_added_failure;
        }

        private void DisplayLearnMore()
        {
            _phoneService.OpenSettings();
            _tracker.TrackEvent("Tap device settings");
        }
    }
}
