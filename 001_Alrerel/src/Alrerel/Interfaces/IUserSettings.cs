/*
 * Declares the persisted user settings: stored accounts, environment choice, a check-in location,
 * several flags, three timestamp queues and the profile. The profile can be read once with
 * GetProfile or observed through Profile. The push token and per-notification saved responses are
 * read and written by key.
 */
using System;
using System.Collections.Generic;
using Alrerel.Core;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface IUserSettings
    {
        IEnumerable<AuthModel> Accounts { get; set; }

        string ActiveEnvironment { get; set; }

        AppEnvironment Environment { get; set; }

        CheckInByLatLng CheckinByLatLng { get; set; }

        string CommandCenter { get; set; }

        string EmergencyLatestVersion { get; set; }

        string EmergencyListByCountries { get; set; }

        bool IsDevModeActive { get; set; }

        bool IsDeviceProfileAdded { get; set; }

        bool IsLoginRequired { get; set; }

        bool OnboardingViewed { get; set; }

        bool ShowRetryPopupFlag { get; set; }

        bool? IsUserLogout { get; set; }

        Queue<DateTime> LoginRequestQueue { get; set; }

        Queue<DateTime> RequestCodeQueue { get; set; }

        Queue<DateTime> VerifyCodeQueue { get; set; }

        IObservable<Profile> Profile { get; }

        Profile GetProfile();

        void SetProfile(Profile profile);

        void ResetEnvironment();

        string GetPushTokenOrDefault(bool emptyIfMissing = false);

        NotficationResponseOption GetNotificationResponse(string notificationId);

        void SetNotificationResponse(string notificationId, NotficationResponseOption response);
    }
}
