/*
 * Wraps the mobile backend's REST endpoints in async methods. Each one builds a URL from BaseUrl
 * or from a fixed Config host, sends it through the inherited HttpClient wrapper, and returns the
 * deserialized body. Most methods make a single request. The sign-in paths do more: LoginAsync and
 * LoginCodeAsync both go through Login, which posts to /auth/token and may retry against the
 * on-premises host. RequestCode probes the Cloud and EU shards in parallel before it falls back to
 * on-premises. Whichever host answers, SetGetEnvironment records its service URLs in the shared
 * userSettings, and Logout clears that record again.
 */
using Microsoft.AppCenter;
using Alrerel.Core;
using Alrerel.Interfaces;
using Alrerel.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Alrerel.Services
{
    /// <summary>
    /// Passes ServiceType.MobileService to the base class and keeps its own reference to the same
    /// userSettings object it hands to the base, so environment writes made here land in that
    /// shared object.
    /// </summary>
    public class ApiService : BaseApiService, IApiService
    {
        /// <summary>
        /// Written by SetGetEnvironment, RequestCode and Logout; it holds the active environment
        /// label and the service URLs chosen at sign-in.
        /// </summary>
        IUserSettings userSettings;
        /// <summary>
        /// Receives diagnostic events around the rich notification request, plus the exception from
        /// a failed logout.
        /// </summary>
        ITracker _tracker;
        public ApiService(string baseUrl, Func<string> getToken, HttpClient httpClient, IUserSettings userSettings, ITracker tracker) : base(baseUrl, getToken, httpClient, userSettings, BaseApiService.ServiceType.MobileService)
        {
            this.userSettings = userSettings;
            this._tracker = tracker;
        }

        /// <summary>
        /// Returns response.Body without looking at StatusCode, so success has to be read from the
        /// returned model itself; the place-based check-in below works the same way.
        /// </summary>
        public async Task<BaseModel> CheckInByLatLngAsync(CheckInByLatLng checkinByLatLng)
        {
            var response = await HttpClient.Post<BaseModel, CheckInByLatLng>($"{BaseUrl}/api/checkin/enable/latlng", checkinByLatLng, GetHeaders());
            return response.Body;
        }

        public async Task<BaseModel> CheckInByPlaceAsync(CheckInByPlace checkinByPlace)
        {
            var response = await HttpClient.Post<BaseModel, CheckInByPlace>($"{BaseUrl}/api/checkin/enable/place", checkinByPlace, GetHeaders());
            return response.Body;
        }

        /// <summary>
        /// Check-out is a GET with no payload and passes DefaultTimeout, which the Post and Put
        /// calls in this class do not take.
        /// </summary>
        public async Task<BaseModel> CheckoutAsync()
        {
            var response = await HttpClient.Get<BaseModel>($"{BaseUrl}/api/checkin/disable", GetHeaders(), DefaultTimeout);
            return response.Body;
        }

        /// <summary>
        /// Logs the request details and header names before the call and the status code after it,
        /// then returns the body whatever the status was.
        /// </summary>
        public async Task<RecipientNotification> GetRecipientNotificationDetailsAsync(string id, string pushToken)
        {
            // id and pushToken are dereferenced through ToString, so a null argument throws here
            // before any request is sent.
            _tracker.TrackEvent("Seldania_Logs", new Dictionary<string, string>
            {
                 {"Method : ", "GetRecipientNotificationDetailsAsync" },
                {"id : ", id.ToString() },
                {"pushToken : ", pushToken.ToString() },
                { "url : ", $"{BaseUrl}/api/notifications/richdetails/{id}/{pushToken}" }
            });
            // Logs only the header names; every value is replaced with "***".
            _tracker.TrackEvent("Seldania_Logs", GetHeaders().Keys.ToDictionary(k => k, k => "***"));

            // Requests the same URL that was logged above.
            var response = await HttpClient.Get<RecipientNotification>($"{BaseUrl}/api/notifications/richdetails/{id}/{pushToken}", GetHeaders(), DefaultTimeout, true);

            _tracker.TrackEvent("Seldania_Logs", new Dictionary<string, string>
            {
                {"Method : ", "GetRecipientNotificationDetailsAsync" },
                { "response Status: ", response.StatusCode.ToString() }
            });

            return response.Body;
        }

        public async Task<List<LiteRecipientNotification>> GetRecipientNotificationsAsync()
        {
            // Fetches every notification for the recipient; GetUnreadRecipientNotificationsAsync
            // below uses the unread path with otherwise the same shape.
            var response = await HttpClient.Get<List<LiteRecipientNotification>>($"{BaseUrl}/api/notifications/all", GetHeaders(), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<Profile> GetProfileAsync()
        {
            var response = await HttpClient.Get<Profile>($"{BaseUrl}/api/profile", GetHeaders(), DefaultTimeout);
            return response.Body;
        }

        public async Task<List<LiteRecipientNotification>> GetUnreadRecipientNotificationsAsync()
        {
            var response = await HttpClient.Get<List<LiteRecipientNotification>>($"{BaseUrl}/api/notifications/unread", GetHeaders(), DefaultTimeout);
            return response.Body;
        }

        public async Task<BaseModel> SendRecipientNotifcationResponseAsync(NotificationResponse notificationResponse)
        {
            // The recipient's answer is sent with PUT rather than POST.
            var response = await HttpClient.Put<BaseModel, NotificationResponse>($"{BaseUrl}/api/notifications/response", notificationResponse, GetHeaders());
            return response.Body;
        }

        /// <summary>
        /// Login method.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="environment"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AuthModel>> LoginAsync(string username, string password, string environment, string customEnvironment = null, bool isJailbroken = false)
        {
            // Maps the UI label to the shard tried first: "Canada" maps to Canada, "UK" maps to
            // EU, and any other label, null included, stays Cloud.
            EnvironmentType environmentEnum = EnvironmentType.Cloud;
            if (environment == "Canada")
            {
                environmentEnum = EnvironmentType.Canada;
            }
            else if (environment == "UK")
            {
                environmentEnum = EnvironmentType.EU;
                environment = "US"; // environment is send as "US". It is a backend requirement
            }

            // Password-grant form fields. customEnvironment may be null and is placed in the form
            // as is. The jailbroken flag is sent as "True" or "False", the output of
            // bool.ToString.
            var loginData = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", password },
                { "environment", environment },
                { "custom_environment", customEnvironment },
                {"jailbroken", isJailbroken.ToString() }
            };

            // Login may switch the stored environment or throw; AppCenter.SetUserId runs only
            // after it has returned.
            var result = await Login(loginData, environmentEnum);

            // Tags AppCenter telemetry with the username that signed in.
            AppCenter.SetUserId(username);
            return result;
        }

        public async Task<IEnumerable<AuthModel>> LoginCodeAsync(string code, string deviceToken, string locale, string appId, UserAgent mobileType, bool isJailbroken = false)
        {
            // Verification-code grant: the code travels in the username field, and mobileType is
            // sent as its enum name through ToString.
            var loginData = new Dictionary<string, string>
            {
                { "grant_type", "verification_code" },
                { "username", code },
                { "devicetoken", deviceToken },
                { "locale", locale },
                { "appId", appId },
                { "mobiletype", mobileType.ToString() },
                { "jailbroken", isJailbroken.ToString() }
            };

            // EnvironmentType defaults to Cloud here, so Login skips the shard branch and goes
            // straight to the 401/404 on-prem fallback check.
            return await Login(loginData); // login code is cloud only atm. no country shards for login code
        }

        /// <summary>
        /// Posts the grant to BaseUrl/auth/token with only an X-VERSION header instead of
        /// GetHeaders, then decides from the status which host the session belongs to.
        /// </summary>
        private async Task<IEnumerable<AuthModel>> Login(Dictionary<string, string> data, EnvironmentType environmentType = EnvironmentType.Cloud)
        {
            var headers = new Dictionary<string, string>
            {
                { "X-VERSION", "3.0.0" }
            };

            var response = await HttpClient.Post<GenericResponse<IEnumerable<AuthModel>>, Dictionary<string, string>>(
            $"{BaseUrl}/auth/token", data, headers);

            // For EU or Canada, a 200 stores that environment and returns at once; any other
            // status falls through to the same checks a Cloud login gets.
            if (environmentType == EnvironmentType.EU || environmentType == EnvironmentType.Canada)
            {
                if (response.StatusCode == HttpStatusCode.OK)// login success, switch enviornment
                {
                    SetGetEnvironment(environmentType);
                    return response.Body.Result;
                }
                //else any non 200 response, that is 401/404, try logging in with Onprem service, drop the error
            }
            // Only 401 and 404 trigger a retry against the on-premises host, using the same form
            // and headers; other failures such as 500 skip it and reach the final return with the
            // first response.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.NotFound)
            {
                response = await HttpClient.Post<GenericResponse<IEnumerable<AuthModel>>, Dictionary<string, string>>(
                     Config.OnPremEnviornmentMobileService + "/auth/token", data, headers);

                // Throws only when the retry both failed and carried an exception; a non-200 retry
                // without an exception carries on.
                if (response.StatusCode != HttpStatusCode.OK && response.Exception != null)
                {
                    throw response.Exception;
                }

                // Runs after any retry that did not throw, so the stored environment becomes
                // OnPrem even when that retry did not return 200.
                SetGetEnvironment(EnvironmentType.OnPrem);
            }
            // A Cloud login that returned 200 writes no environment here, so the settings keep
            // whatever they already held.
            return response.Body.Result;
        }

        public async Task<List<PlacesAutoCompletePrediction>> AutoCompleteLocations(string input)
        {
            // The input is URL-encoded so spaces or an ampersand in the typed text cannot break
            // the query string.
            var response = await HttpClient.Get<List<PlacesAutoCompletePrediction>>($"{BaseUrl}/api/place/autocomplete?input={HttpUtility.UrlEncode(input)}", GetHeaders(), DefaultTimeout);
            return response.Body;
        }

        public async Task<GooglePlaceDetails> Place(string id)
        {
            // The place id goes into the path as given, without encoding.
            var response = await HttpClient.Get<GooglePlaceDetails>($"{BaseUrl}/api/place/{id}", GetHeaders(), DefaultTimeout);
            return response.Body;
        }

        public async Task<GooglePlaceDetails> PlaceReverseGeo(double lat, double lon)
        {
            // Uses the invariant culture so the decimal separator stays a dot. For example, 51.5
            // and -0.12 give /api/place/reverse/51.5/-0.12 even under a locale that would print
            // "51,5".
            var response = await HttpClient.Get<GooglePlaceDetails>($"{BaseUrl}/api/place/reverse/{lat.ToString(CultureInfo.InvariantCulture)}/{lon.ToString(CultureInfo.InvariantCulture)}", GetHeaders(), DefaultTimeout);
            return response.Body;
        }

        public async Task<BaseModel> RegisterPush(PushRegistration pushRegistration)
        {
            var response = await HttpClient.Post<BaseModel, PushRegistration>($"{BaseUrl}/api/push/register", pushRegistration, GetHeaders());
            // The server body is discarded; a new BaseModel reports only whether the status was
            // 200, so any failure detail from the server is not passed on.
            return new BaseModel { Success = response.StatusCode == HttpStatusCode.OK };
        }

        public async Task<BaseModel> RegisterPushV2(TokenRegistration tokenRegistration)
        {
            var response = await HttpClient.Post<BaseModel, TokenRegistration>($"{BaseUrl}/api/push/registerToken", tokenRegistration, GetHeaders());
            // Same status-only result as RegisterPush, sent to the registerToken path.
            return new BaseModel { Success = response.StatusCode == HttpStatusCode.OK };
        }

        public async Task<BaseModel> RequestCode(string deviceAddress, bool isJailbroken = false)
        {
            // Finds which shard knows the device address, asks that shard to send a verification
            // code, and stores it as the environment. If no shard confirms the address, it asks
            // the on-premises service instead.
            HttpResponse<BaseModel> response = null;

            // Add the shard urls and the corresponding environment type. On <AzureGeo>/api do a POST to the verificationcode/verifyUser endpoint; Return the first succeeded response. 
            var shardUrls = new Dictionary<EnvironmentType, string>
            {
                { EnvironmentType.Cloud, Config.CloudEnviornmentMobileService }
                , { EnvironmentType.EU, Config.EUEnviornmentMobileService }
            };

            // Keyed by shard, so the key of the winning entry can later choose the environment to
            // store.
            ConcurrentDictionary<EnvironmentType, Task<HttpResponse<BaseModel>>> taskList = new ConcurrentDictionary<EnvironmentType, Task<HttpResponse<BaseModel>>>();
            var verificationEndpoint = "/api/verificationcode/";
            // The same form is sent to both verifyUser probes and to the final shard request call.
            var requestData = new Dictionary<string, string>
            {
                { "address", deviceAddress }
                ,{ "jailbroken", isJailbroken.ToString() }
            };

            foreach (var shardUrl in shardUrls)
            {
                // Each Post is started without being awaited, so the two shard probes run at the
                // same time.
                var request = HttpClient.Post<BaseModel, Dictionary<string, string>>(
                    $"{shardUrl.Value}{verificationEndpoint}verifyUser", requestData, GetHeaders()
                );
                taskList.TryAdd(shardUrl.Key, Helper.TaskForWhenAllDone(request, shardUrl.Key.ToString()));
            }

            // Waits for every wrapped probe before reading any result, so a slow shard delays the
            // outcome even if the other has already succeeded.
            await Task.WhenAll(taskList.Values.ToArray()).ConfigureAwait(false);
            // Takes the first entry whose result body has Success true. If both shards succeed,
            // the winner follows the dictionary's enumeration order. With no match, FirstOrDefault
            // yields a default pair whose Value is null, and the ?. on the next line turns that
            // into a null response.
            var firstSucceeded = taskList.Where(t => t.Value != null && t.Value.Result?.Body != null && t.Value.Result.Body.Success).FirstOrDefault();
            response = firstSucceeded.Value?.Result;

            string path = "";
            // The probe must have returned 200 with a successful body. SetGetEnvironment then
            // stores that shard and returns its mobile service URL, and
            // "/api/verificationcode/request" is appended to it.
            if (response != null && response.StatusCode == HttpStatusCode.OK && response.Body != null && response.Body.Success)
            {
                userSettings.ActiveEnvironment = "US"; // US is the backend environment for all shards
                path = SetGetEnvironment(firstSucceeded.Key) + verificationEndpoint + "request";
                response = await HttpClient.Post<BaseModel, Dictionary<string, string>>(
                    path, requestData,
                    GetHeaders());
            }
            else
            {
                // Fallback when no shard confirmed the address: an on-prem GET with the address in
                // the path and the flag in the query, for example
                // .../api/verificationcode/request/{address}?jailbroken=False.
                path = $"{Config.OnPremEnviornmentMobileService}{verificationEndpoint}request/{deviceAddress}?jailbroken={isJailbroken.ToString()}";

                response = await HttpClient.Get<BaseModel>(path, GetHeaders(), DefaultTimeout);
                // The environment becomes OnPrem only on a 200 here; otherwise the settings are
                // left as they were.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    SetGetEnvironment(EnvironmentType.OnPrem);
                }
            }
            // Runs on every path that did not throw, so telemetry is tagged with the address
            // whether or not a code was sent.
            AppCenter.SetUserId(deviceAddress);
            return response.Body;
        }

        // sets and gets the mobile service/incident service url in userSettings
        private string SetGetEnvironment(EnvironmentType environmentType)
        {
            // A fresh AppEnvironment is built on each call, so both URLs are replaced together
            // instead of being merged with the previous values.
            AppEnvironment appEnvironment = new AppEnvironment();
            // Cloud and EU also reset ActiveEnvironment to "US", while OnPrem and Canada leave it
            // as it was. Canada is given the on-prem URLs. An enum value with no case leaves both
            // URLs unset but still overwrites userSettings.Environment.
            switch (environmentType)
            {
                case EnvironmentType.Cloud:
                    appEnvironment.MobileServiceUrl = Config.CloudEnviornmentMobileService;
                    appEnvironment.MobileIncidentServiceUrl = Config.CloudEnvironmentIncidentService;
                    userSettings.ActiveEnvironment = "US"; // the default backend environment
                    break;
                case EnvironmentType.OnPrem:
                    appEnvironment.MobileServiceUrl = Config.OnPremEnviornmentMobileService;
                    appEnvironment.MobileIncidentServiceUrl = Config.OnPremEnvironmentIncidentService;
                    break;
                case EnvironmentType.EU:
                    appEnvironment.MobileServiceUrl = Config.EUEnviornmentMobileService;
                    appEnvironment.MobileIncidentServiceUrl = Config.EUEnvironmentIncidentService;
                    userSettings.ActiveEnvironment = "US"; // the default backend environment
                    break;
                case EnvironmentType.Canada:
                    appEnvironment.MobileServiceUrl = Config.OnPremEnviornmentMobileService;
                    appEnvironment.MobileIncidentServiceUrl = Config.OnPremEnvironmentIncidentService;
                    break;
            }
            // Stores the environment before returning its URL, so a caller that uses the returned
            // URL acts on the environment already saved.
            userSettings.Environment = appEnvironment;
            return appEnvironment.MobileServiceUrl;
        }

        #region Create Notiication
        public async Task<Notification> CreateDefaultNotificationAsync()
        {
            // From here on, the notification, report, recipient, division and logout calls pass
            // true to GetHeaders, unlike the recipient-side calls earlier in the class.
            var response = await HttpClient.Get<Notification>($"{BaseUrl}/api/notifications/defaultnotification", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<GenericResponse<Notification>> CreateNotificationAsync(Notification notification)
        {
            // Creates a notification with POST; UpdateNotificationAsync sends the same model to
            // the same path with PUT.
            var response = await HttpClient.Post<GenericResponse<Notification>, Notification>($"{BaseUrl}/api/notifications/details", notification, GetHeaders(true));
            return response.Body;
        }

        public async Task<PagedList<LiteNotification>> SearchNotificationsAsync(string query, int? max = 100, int? start = 0)
        {
            // max and start default to 100 and 0. A null passed explicitly interpolates as an
            // empty string, giving "&start=&max=". The query text is URL-encoded.
            var response = await HttpClient.Get<PagedList<LiteNotification>>($"{BaseUrl}/api/notifications/search?query={HttpUtility.UrlEncode(query)}&start={start}&max={max}", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }
        #endregion

        #region Notifcation Details

        public async Task<Notification> GetNotificationDetailsAsync(string id)
        {
            // The id is concatenated into the path without encoding; the initiation-details and
            // terminate calls below do the same.
            var response = await HttpClient.Get<Notification>($"{BaseUrl}/api/notifications/details/" + id, GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<NotificationInitiationDetails> GetNotificationInitiatorDetailsAsync(string id)
        {
            var response = await HttpClient.Get<NotificationInitiationDetails>($"{BaseUrl}/api/notifications/initiationdetails/" + id, GetHeaders(true), DefaultTimeout);
            return response.Body;
        }

        public async Task<NotificationInitiationDetails> GetOneStepNotificationInitiationDetailsAsync(Notification notification)
        {
            // Posts the whole notification model rather than an id, so details can be fetched for
            // a notification that has not been saved.
            var response = await HttpClient.Post<NotificationInitiationDetails, Notification>($"{BaseUrl}/api/notifications/onestepinitiationdetails", notification, GetHeaders(true));
            return response.Body;
        }

        public async Task<GenericResponse<Notification>> UpdateNotificationAsync(Notification notification)
        {
            var response = await HttpClient.Put<GenericResponse<Notification>, Notification>($"{BaseUrl}/api/notifications/details", notification, GetHeaders(true));
            return response.Body;
        }

        public async Task<RecipientInfo> GetRecipientDetailsAsync(Recipient recipient)
        {
            var response = await HttpClient.Post<RecipientInfo, Recipient>($"{BaseUrl}/api/recipients/details", recipient, GetHeaders(true), true);
            return response.Body;
        }

        public async Task<GenericResponse<string>> InitiateNotificationAsync(NotificationInitiation notificationInitiation)
        {
            // The body is a GenericResponse carrying a string result.
            var response = await HttpClient.Post<GenericResponse<string>, NotificationInitiation>($"{BaseUrl}/api/notifications/initiate", notificationInitiation, GetHeaders(true));
            return response.Body;
        }

        public async Task<GenericResponse> TerminateNotificationAsync(string id)
        {
            // Termination is requested with a GET to a path ending in the notification id.
            var response = await HttpClient.Get<GenericResponse>($"{BaseUrl}/api/notifications/terminate/" + id, GetHeaders(true), DefaultTimeout);
            return response.Body;
        }
        #endregion
        #region Voice File
        public async Task<VoiceFileModel> GetVoiceFileDetailsAsync(int id)
        {
            // Returns the voice file's details; GetVoiceFileStreamAsync below returns the audio
            // through the stream path for the same id.
            var response = await HttpClient.Get<VoiceFileModel>($"{BaseUrl}/api/voice/{id}", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<VoiceStreamModel> GetVoiceFileStreamAsync(int id)
        {
            var response = await HttpClient.Get<VoiceStreamModel>($"{BaseUrl}/api/voice/stream/{id}", GetHeaders(true), DefaultTimeout);
            return response.Body;
        }
        public async Task<VoiceFileModel> UploadVoiceFileAsync(UploadVoiceFileModel uploadVoiceFileModel, System.IO.Stream stream)
        {
            // Metadata travels in the query string while the audio goes in the multipart body.
            // FileName, Locale and Title are URL-encoded, so a title "Fire drill" becomes
            // "Fire+drill". FileType is inserted through its ToString form.
            var parameters = $"FileName={HttpUtility.UrlEncode(uploadVoiceFileModel.FileName)}&Locale={HttpUtility.UrlEncode(uploadVoiceFileModel.Locale)}&Title={HttpUtility.UrlEncode(uploadVoiceFileModel.Title)}&FileType={uploadVoiceFileModel.FileType}";
            var response = await HttpClient.Multipart<VoiceFileModel>($"{BaseUrl}/api/voice/stream?" + parameters, stream, null, GetHeaders(true));
            return response.Body;
        }
        #endregion

        #region Report
        public async Task<PagedList<LiteReport>> SearchReportsAsync(string query, int? max = 100, int? start = 0)
        {
            // Same paging scheme as the notification search: defaults of 100 and 0, with the query
            // URL-encoded.
            var response = await HttpClient.Get<PagedList<LiteReport>>($"{BaseUrl}/api/reports/search?query={HttpUtility.UrlEncode(query)}&start={start}&max={max}", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<Report> GetReportDetailsAsync(string reportId)
        {
            var response = await HttpClient.Get<Report>($"{BaseUrl}/api/reports/details/" + reportId, GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<GroupReport> GetNotificationGroupReportDetailsAsync(string reportId)
        {
            // Group reports use their own path, with the report id appended unencoded.
            var response = await HttpClient.Get<GroupReport>($"{BaseUrl}/api/reports/group/details/" + reportId, GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }
        #endregion

        #region Recipient
        public async Task<PagedList<Recipient>> SearchRecipientsAsync(string query, int? max = 100, int? start = 0)
        {
            // Searches all recipient kinds; the individuals and groups searches below narrow the
            // path while keeping the same paging parameters.
            var response = await HttpClient.Get<PagedList<Recipient>>($"{BaseUrl}/api/recipients/search?query={HttpUtility.UrlEncode(query)}&start={start}&max={max}", GetHeaders(true), DefaultTimeout);
            return response.Body;
        }

        public async Task<PagedList<Recipient>> SearchIndividualsAsync(string query, int? max = 100, int? start = 0)
        {
            var response = await HttpClient.Get<PagedList<Recipient>>($"{BaseUrl}/api/recipients/search/individuals?query={HttpUtility.UrlEncode(query)}&start={start}&max={max}", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<NotificationInitiationDetails> SearchInitiationAdditionalRecipients(string id, string searchText, int searchByTextId)
        {
            // searchText is URL-encoded, while id goes into the path as given and searchByTextId
            // is an int.
            var response = await HttpClient.Get<NotificationInitiationDetails>($"{BaseUrl}/api/notifications/search/additionalrecipient/{id}?searchText={  HttpUtility.UrlEncode(searchText)  }&searchByTextId={searchByTextId}", GetHeaders(true), DefaultTimeout);
            return response.Body;
        }

        public async Task<PagedList<Recipient>> SearchAdditionalRecipientAsync(AdditionalRecipientSearchModel additionalRecipientSearchModel)
        {
            // The search criteria travel as a POST body instead of in the query string.
            var response = await HttpClient.Post<PagedList<Recipient>,AdditionalRecipientSearchModel>($"{BaseUrl}/api/recipients/search/additionalRecipients", additionalRecipientSearchModel, GetHeaders(true));
            return response.Body;
        }

        public async Task<PagedList<Recipient>> SearchGroupsAsync(string query, int? max = 100, int? start = 0)
        {
            var response = await HttpClient.Get<PagedList<Recipient>>($"{BaseUrl}/api/recipients/search/groups?query={HttpUtility.UrlEncode(query)}&start={start}&max={max}", GetHeaders(true), DefaultTimeout);
            return response.Body;
        }

        public async Task<List<Recipient>> GetGroupRecipientsAsync(Recipient recipient)
        {
            // Posts the whole Recipient model to list a group's members.
            var response = await HttpClient.Post<List<Recipient>, Recipient>($"{BaseUrl}/api/recipients/groupmembers", recipient, GetHeaders(true), true);
            return response.Body;
        }
        public async Task<List<Recipient>> GetGroupRecipientsAsyncV2(string groupName)
        {
            // V2 sends only the group name string as the request body.
            var response = await HttpClient.Post<List<Recipient>, string>($"{BaseUrl}/api/recipients/groupmembersV2", groupName, GetHeaders(true), true);
            return response.Body;
        }
        #endregion

        public async Task<Division> GetDivisionAsync()
        {
            // Plain division lookup; the two methods below ask for the divisions available when
            // creating or editing a notification.
            var response = await HttpClient.Get<Division>($"{BaseUrl}/api/lookup/division", GetHeaders(true), DefaultTimeout);
            return response.Body;
        }

        public async Task<Division> GetDivisionForCreateNotificationAsync()
        {
            var response = await HttpClient.Get<Division>($"{BaseUrl}/api/lookup/division/available/createNotification", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<Division> GetDivisionForEditNotificationAsync()
        {
            var response = await HttpClient.Get<Division>($"{BaseUrl}/api/lookup/division/available/editNotification", GetHeaders(true), DefaultTimeout, true);
            return response.Body;
        }

        public async Task<GenericResponse<IEnumerable<AuthModel>>> RefreshToken(string environmentType)
        {
            // Builds a refresh_token grant from the signed-in user held in IdentityContext. A
            // non-null environmentType overrides the profile's environment, and missing custom
            // environment or token values are sent as empty strings.
            var environment = environmentType ?? IdentityContext.Instance.User.Profile.Environment;
            var customEnviornment = IdentityContext.Instance.User.Profile.CustomEnvironment ?? "";
            var refreshToken = IdentityContext.Instance.User.RefreshToken ?? "";
            var accessToken = IdentityContext.Instance.User.AccessToken ?? "";

            var data = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "environment",environment },
                { "custom_environment",  customEnviornment},
                { "refresh_token",  refreshToken},
                { "access_token", accessToken }
            };

            // Sends the same X-VERSION header as Login instead of GetHeaders.
            var headers = new Dictionary<string, string>
            {
                { "X-VERSION", "3.0.0" }
            };

            // Posts only to BaseUrl; unlike Login, there is no retry against another host here.
            var response = await HttpClient.Post<GenericResponse<IEnumerable<AuthModel>>, Dictionary<string, string>>(
            $"{BaseUrl}/auth/token", data, headers); 

            // A 401 that carried an exception and has no body gets a new body flagged Unauthorized
            // that holds that exception, so the caller still receives a non-null result.
            if (response.Exception != null && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                if( response.Body == null)
                {
                    response.Body = new GenericResponse<IEnumerable<AuthModel>>(null) { Unauthorized = true , Exception = response.Exception};
                }
                
            }
            else if (response.StatusCode == HttpStatusCode.OK)
            {
                // On a 200 the body is marked Succeeded before it is returned; other statuses
                // return the body as it was deserialized.
                response.Body.Succeeded = true;
            }

            return response.Body;
        }
        public async Task Logout(string deviceToken, string userId)
        {
            // Exceptions from the request or the reset are reported to the tracker and not
            // rethrown.
            try
            {
                await HttpClient.Get<BaseModel>($"{BaseUrl}/api/logout/" + deviceToken + "/"+ userId, GetHeaders(true), DefaultTimeout);
                // Runs once the GET has returned, whatever its status. If the request throws, this
                // reset is skipped and the stored environment is kept.
                userSettings.ResetEnvironment();  
                userSettings.ActiveEnvironment = null;
            }
            catch (Exception ex)
            {
                _tracker.TrackException(ex, "Exception caught while Log out; Exception Message: " + ex.Message);
            }
        }
    }
}
