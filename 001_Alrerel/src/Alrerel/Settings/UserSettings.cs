/*
 * Implements the user settings on an Acr ISettings store, with accounts passed through to an
 * IAccountStore. Strings and bools are stored directly under the property's name. Other values go
 * through GetObject and SetObject as JSON strings, and setting one of them to null removes its
 * key. The profile is saved and also pushed to a BehaviorSubject seeded from storage at
 * construction, so writes made through SetProfile reach observers as well as storage.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Acr.Settings;
using Alrerel.Core;
using Alrerel.Interfaces;
using Alrerel.Models;
using Newtonsoft.Json;

namespace Alrerel.Settings
{
    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// Only read in this class; a token exists only if other code stores it under this key.
        /// </summary>
        private const string PushTokenKey = "PushToken";
        private readonly ISettings _settings;
        private readonly IAccountStore _accountStore;
        private readonly BehaviorSubject<Profile> _profile;

        public UserSettings(ISettings settings, IAccountStore accountStore)
        {
            _settings = settings;
            _accountStore = accountStore;
            // Seeded with the stored profile, possibly null, so subscribers get the current value
            // at once. GetProfile reads _settings, which is why _settings must be assigned before
            // this line.
            _profile = new BehaviorSubject<Profile>(GetProfile());
        }

        public IEnumerable<AuthModel> Accounts
        {
            get => _accountStore.Accounts;
            set => _accountStore.Accounts = value;
        }

        public string ActiveEnvironment
        {
            // Keys come from nameof, so renaming a property changes its storage key and leaves
            // values saved under the old name unread.
            get => _settings.Get<string>(nameof(ActiveEnvironment));
            set => _settings.Set(nameof(ActiveEnvironment), value);
        }

        public AppEnvironment Environment
        {
            // Read from JSON; a missing key yields null.
            get => GetObject<AppEnvironment>(nameof(Environment));
            set => SetObject(nameof(Environment), value);
        }

        public CheckInByLatLng CheckinByLatLng
        {
            get => GetObject<CheckInByLatLng>(nameof(CheckinByLatLng));
            set => SetObject(nameof(CheckinByLatLng), value);
        }

        public string CommandCenter
        {
            get => _settings.Get<string>(nameof(CommandCenter));
            set => _settings.Set(nameof(CommandCenter), value);
        }

        public string EmergencyLatestVersion
        {
            get => _settings.Get<string>(nameof(EmergencyLatestVersion));
            set => _settings.Set(nameof(EmergencyLatestVersion), value);
        }

        public string EmergencyListByCountries
        {
            get => _settings.Get<string>(nameof(EmergencyListByCountries));
            set => _settings.Set(nameof(EmergencyListByCountries), value);
        }

        public bool IsDevModeActive
        {
            get => _settings.Get<bool>(nameof(IsDevModeActive));
            set => _settings.Set(nameof(IsDevModeActive), value);
        }

        public bool IsDeviceProfileAdded
        {
            get => _settings.Get<bool>(nameof(IsDeviceProfileAdded));
            set => _settings.Set(nameof(IsDeviceProfileAdded), value);
        }

        public bool IsLoginRequired
        {
            get => _settings.Get<bool>(nameof(IsLoginRequired));
            set => _settings.Set(nameof(IsLoginRequired), value);
        }

        public bool OnboardingViewed
        {
            get => _settings.Get<bool>(nameof(OnboardingViewed));
            set => _settings.Set(nameof(OnboardingViewed), value);
        }

        public bool ShowRetryPopupFlag
        {
            get => _settings.Get<bool>(nameof(ShowRetryPopupFlag));
            set => _settings.Set(nameof(ShowRetryPopupFlag), value);
        }

        public bool? IsUserLogout
        {
            // Stored as JSON so a missing key reads as null, distinct from a stored false;
            // assigning null removes the key.
            get => GetObject<bool?>(nameof(IsUserLogout));
            set => SetObject(nameof(IsUserLogout), value);
        }

        public Queue<DateTime> LoginRequestQueue
        {
            // A missing key yields a new empty queue that is not saved. Changes to the returned
            // queue persist only when the queue is assigned back through this setter.
            get => GetObject<Queue<DateTime>>(nameof(LoginRequestQueue)) ?? new Queue<DateTime>();
            set => SetObject(nameof(LoginRequestQueue), value);
        }

        public Queue<DateTime> RequestCodeQueue
        {
            get => GetObject<Queue<DateTime>>(nameof(RequestCodeQueue)) ?? new Queue<DateTime>();
            set => SetObject(nameof(RequestCodeQueue), value);
        }

        public Queue<DateTime> VerifyCodeQueue
        {
            get => GetObject<Queue<DateTime>>(nameof(VerifyCodeQueue)) ?? new Queue<DateTime>();
            set => SetObject(nameof(VerifyCodeQueue), value);
        }

        public IObservable<Profile> Profile => _profile;

        public Profile GetProfile()
        {
            return GetObject<Profile>(nameof(Profile));
        }

        /// <summary>
        /// Storage is written before observers are notified, so a subscriber that calls GetProfile
        /// sees the new profile; a null profile removes the key and emits null.
        /// </summary>
        public void SetProfile(Profile profile)
        {
            SetObject(nameof(Profile), profile);
            _profile.OnNext(profile);
        }

        public void ResetEnvironment()
        {
            // Uses the setter, which removes the stored key when given null.
            Environment = null;
        }

        public string GetPushTokenOrDefault(bool emptyIfMissing = false)
        {
            var token = _settings.Get<string>(PushTokenKey);
            // Example with no stored token: GetPushTokenOrDefault() returns "default" and
            // GetPushTokenOrDefault(true) returns an empty string; a stored token is returned
            // unchanged.
            return string.IsNullOrEmpty(token) ? (emptyIfMissing ? string.Empty : "default") : token;
        }

        public NotficationResponseOption GetNotificationResponse(string notificationId)
        {
            // The key is "Response_" plus the id. Concatenation treats a null id as empty, so all
            // null ids share the key "Response_".
            return GetObject<NotficationResponseOption>("Response_" + notificationId);
        }

        public void SetNotificationResponse(string notificationId, NotficationResponseOption response)
        {
            SetObject("Response_" + notificationId, response);
        }

        private T GetObject<T>(string key)
        {
            var json = _settings.Get<string>(key);
            // Null or empty JSON gives default(T), which is null for reference and nullable types.
            // Malformed JSON makes DeserializeObject throw.
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        private void SetObject(string key, object value)
        {
            // Null removes the key instead of storing the JSON text null, so a later GetObject
            // sees a missing key and returns default.
            if (value == null)
                _settings.Remove(key);
            else
                _settings.Set(key, JsonConvert.SerializeObject(value));
        }
    }
}
