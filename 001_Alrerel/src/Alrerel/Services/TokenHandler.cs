/*
 * Keeps the signed-in user's access token fresh and ends the session. A System.Timers.Timer,
 * created only when IdentityContext reports an authenticated user, fires RenewToken at three
 * quarters of the token lifetime. RenewToken asks one or both environments for a new token, stores
 * the chosen one in IdentityContext and resets the interval. StartWatching must be called before
 * the timer runs, and StopWatching stops and closes it. Logout, which also runs when a
 * BaseViewModel sends "ReAuthorizeNotifications", navigates away, tells the API, clears the
 * identity and user flags, and stops the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using Alrerel.Core;
using Alrerel.Helpers;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using Xamarin.Forms;

namespace Alrerel.Services
{

    public class TokenHandler : ITokenHandler
    {
        readonly IApiService _apiService;
        readonly ITracker _tracker;
        private readonly IUserSettings _userSettings;
        private System.Timers.Timer _timer;
        private IUserDialogs _userDialogs;
        private INavigationService _navigationService;

        public TokenHandler(IApiService apiService, ITracker tracker, IUserSettings userSettings, IUserDialogs userDialogs, INavigationService navigationService)
        {
            _apiService = apiService;
            _tracker = tracker;
            _userSettings = userSettings;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
            // This only builds the timer; it does not start until StartWatching is called.
            InitTimer();
            // Any BaseViewModel message under this name triggers a full Logout.
            MessagingCenter.Subscribe<BaseViewModel>(this, "ReAuthorizeNotifications", async (source) =>
            {
                await Logout();
            });
        }

        private void InitTimer()
        {
            if (!IdentityContext.Instance.IsAuthenticated)
            {
                return;
            }

            // The timer keeps the default AutoReset of true, so it fires again at each interval
            // until it is stopped.
            _timer = new System.Timers.Timer(CalculateInterval(IdentityContext.Instance.User.ExpiresIn));
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// This is async void because it is an event handler; RenewToken catches its own
        /// exceptions, so none escape onto the timer thread.
        /// </summary>
        private async void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            await RenewToken();
        }


        public async Task RenewToken()
        {
            try
            {
                _tracker.TrackEvent("API RenewToken");

                // With no active environment saved, both regions are tried, and the first usable
                // answer picks the environment to remember.
                string[] environments = new string[] { "Canada", "US" };

                if (StringExtensions.HasValue(_userSettings.ActiveEnvironment))
                {
                    environments = new string[] { _userSettings.ActiveEnvironment };
                }

                var taskList = new ConcurrentDictionary<string, Task<GenericResponse<IEnumerable<AuthModel>>>>();

                foreach (var environment in environments)
                {
                    // One refresh per environment runs concurrently, keyed by environment name.
                    taskList.TryAdd(environment, _apiService.RefreshToken(environment).TaskForWhenAllDone("WhenAllDone"));
                }


                await Task.WhenAll(taskList.Values.ToArray());
                // Keeps only completed requests that succeeded, then takes one not marked
                // Unauthorized. When both qualify, the winner follows the dictionary's enumeration
                // order, not the array order.
                var result = taskList.Where(t => t.Value != null
                    && t.Value?.Result != null
                    && t.Value.Result.Succeeded);
                var actual = result.FirstOrDefault(x => x.Value != null && !x.Value.Result.Unauthorized);

                // A successful reply with an empty token list matches neither branch, so nothing
                // is updated or thrown.
                if (actual.Value?.Result is GenericResponse<IEnumerable<AuthModel>> genericResponse && genericResponse.Result is IEnumerable<AuthModel> authModels && authModels.Any())
                {
                    _userSettings.ActiveEnvironment = actual.Key;

                    var token = authModels.FirstOrDefault();
                    IdentityContext.Instance.UpdateToken(token);

                    // A renewed token moves the next firing to 75% of its own lifetime.
                    _timer.Interval = CalculateInterval(token.ExpiresIn);

                    _tracker.TrackEvent("API Response  RenewToken");
                }
                else if (actual.Value?.Result == null)
                {
                    Helper.Log($"is genericResponse Null {actual.Value?.Result == null}", "RenewToken");
                    // When nothing succeeded, the first entry's exception is rethrown so the
                    // catches below decide between flagging a new login and only tracking the
                    // error.
                    var failedResponse = taskList.FirstOrDefault();
                    throw failedResponse.Value?.Result?.Exception;
                }
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized || ex.StatusCode == HttpStatusCode.InternalServerError)
            {
                // A 401 or 500 on refresh is treated as unrecoverable, so the user is marked as
                // needing to log in again.
                Helper.Log($"{ex.Message} :: {ex.StackTrace}", "RenewToken");
                _userSettings.IsLoginRequired = true;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and tracked but leaves the login state and the timer
                // as they were.
                Helper.Log($"{ex.Message} :: {ex.StackTrace}", "RenewToken");

                _tracker.TrackException(ex, "API RenewToken - Failed");
            }
        }

        public void StartWatching()
        {
            if (_timer == null)
            {
                InitTimer();
            }

            _timer.Start();
        }

        public void StopWatching()
        {
            if (_timer is null)
            {
                return;
            }

            _timer.Stop();
            _timer.Close();
        }

        /// <summary>
        /// Takes timeout in seconds and returns milliseconds: 3600 gives 3600 × 0.75 × 1000 =
        /// 2,700,000, capped by Config.TimerMaximumInterval when that is smaller.
        /// </summary>
        double CalculateInterval(long timeout)
        {
            var total = (timeout * 0.75 * 1000);

            return total <= Config.TimerMaximumInterval ? total : Config.TimerMaximumInterval;
        }

        public async Task Logout()
        {
            var deviceToken = _userSettings.GetPushTokenOrDefault(true);
            // Users who have seen onboarding go to the login page; the rest go back to the start
            // page.
            var page = _userSettings.OnboardingViewed ? "login" : "start";

            await _navigationService.Navigate(page, resetRoot: true);

            _userSettings.IsLoginRequired = false;

            // The id is taken while the identity is still set, since IdentityContext.Clear runs
            // only after the API call.
            var onDemandId = IdentityContext.Instance.User.Profile.Id;
            await _apiService.Logout(deviceToken, onDemandId);
            _userSettings.IsUserLogout = true;
            _userSettings.IsDeviceProfileAdded = false;
            _userSettings.ShowRetryPopupFlag = false;
            IdentityContext.Clear(_userSettings);
            StopWatching();
            _tracker.TrackEvent("Tap logoff success");
            // Leaves the app pointed at the Cloud environment for the next sign-in.
            Config.SetEnvironemnt(EnvironmentType.Cloud);
        }

    }
}
