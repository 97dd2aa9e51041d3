/*
 * Every entry point reads the current Firebase token and writes it to settings first, so the
 * stored token tracks the latest one. RegisterAsync then sends it to the server with the app id
 * and environment, but only for a signed-in user. It records the server's answer in the user
 * settings and tracks it; any exception is tracked and gives false. All dependencies but the
 * context are factories, resolved at each call.
 */
using System;
using System.Threading.Tasks;
using Acr.Settings;
using Alrerel.Core;
using Alrerel.Interfaces;
using Alrerel.Models;
using AndroidX.Core.App;
using Android.Content;
using Firebase.Iid;

namespace Alrerel.Droid.Services
{
    // The Firebase token of this install, kept in the settings under PushToken and registered with the server once signed in
    // (which adds this device to the user's profile).
    public class PushService : IPushService
    {
        private const string PushTokenKey = "PushToken";
        private readonly Context _context;
        private readonly ISettings _settings;
        private readonly Func<IApiService> _apiService;
        private readonly Func<IUserSettings> _userSettings;
        private readonly Func<ITracker> _tracker;

        public PushService(Context context, ISettings settings, Func<IApiService> apiService, Func<IUserSettings> userSettings, Func<ITracker> tracker)
        {
            _context = context;
            _settings = settings;
            _apiService = apiService;
            _userSettings = userSettings;
            _tracker = tracker;
        }

        public async Task<bool> RegisterAsync(string environment)
        {
            var token = StoreToken();
            // Signed out: the token is still stored, but nothing is sent and the result is false.
            if (!IdentityContext.Instance.IsAuthenticated)
                return false;
            try
            {
                var result = await _apiService().RegisterPushV2(new TokenRegistration
                {
                    Token = token,
                    DeviceType = "Android",
                    AppId = App.Instance?.AppId,
                    Environment = environment
                }).ConfigureAwait(false);
                // Follows the server's answer, so a failed registration sets this back to false.
                _userSettings().IsDeviceProfileAdded = result.Success;
                _tracker().TrackEvent("Push registered", new System.Collections.Generic.Dictionary<string, string> { { "Success", result.Success.ToString() } });
                return result.Success;
            }
            catch (Exception ex)
            {
                _tracker().TrackException(ex, "Push registration failed");
                return false;
            }
        }

        /// <summary>
        /// Only stores the token and sends nothing; MainActivity calls this at start-up.
        /// </summary>
        public Task RegisterForPush()
        {
            StoreToken();
            return Task.CompletedTask;
        }

        public void RefreshPushToken()
        {
            // Drops the Firebase instance id and then reads and stores the token again.
            FirebaseInstanceId.Instance.DeleteInstanceId();
            StoreToken();
        }

        public Task<bool> IsPushNotificaitonsPermissionEnabled()
        {
            // Reports Android's notification switch for this app, which does not depend on any
            // token.
            return Task.FromResult(NotificationManagerCompat.From(_context).AreNotificationsEnabled());
        }

        private string StoreToken()
        {
            var token = FirebaseInstanceId.Instance.Token;
            _settings.Set(PushTokenKey, token);
            return token;
        }
    }
}
