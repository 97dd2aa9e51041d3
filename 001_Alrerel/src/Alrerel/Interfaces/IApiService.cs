/*
 * Declares the calls the app makes to its main service: check-in and checkout, recipient
 * notifications and responses, sign-in by password or code, places lookup, push registration,
 * creating, editing, starting and stopping notifications, voice files, reports, recipient and
 * group search, division data, token refresh and logout. Each call is asynchronous and returns a
 * model, a generic response wrapper or a paged list.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface IApiService
    {
        Task<BaseModel> CheckInByLatLngAsync(CheckInByLatLng checkinByLatLng);

        Task<BaseModel> CheckInByPlaceAsync(CheckInByPlace checkinByPlace);

        Task<BaseModel> CheckoutAsync();

        Task<RecipientNotification> GetRecipientNotificationDetailsAsync(string id, string pushToken);

        Task<List<LiteRecipientNotification>> GetRecipientNotificationsAsync();

        Task<Profile> GetProfileAsync();

        Task<List<LiteRecipientNotification>> GetUnreadRecipientNotificationsAsync();

        Task<BaseModel> SendRecipientNotifcationResponseAsync(NotificationResponse notificationResponse);

        /// <summary>
        /// Sign-in yields a collection, so one login can return several accounts; the jailbreak
        /// flag defaults to false and the custom environment to null.
        /// </summary>
        Task<IEnumerable<AuthModel>> LoginAsync(string username, string password, string environment, string customEnvironment = null, bool isJailbroken = false);

        /// <summary>
        /// Code sign-in also sends the push token, locale, app Id and platform with the request.
        /// </summary>
        Task<IEnumerable<AuthModel>> LoginCodeAsync(string code, string deviceToken, string locale, string appId, UserAgent mobileType, bool isJailbroken = false);

        Task<List<PlacesAutoCompletePrediction>> AutoCompleteLocations(string input);

        Task<GooglePlaceDetails> Place(string id);

        Task<GooglePlaceDetails> PlaceReverseGeo(double lat, double lon);

        Task<BaseModel> RegisterPush(PushRegistration pushRegistration);

        /// <summary>
        /// A second registration call taking a token model, next to the older push registration
        /// model.
        /// </summary>
        Task<BaseModel> RegisterPushV2(TokenRegistration tokenRegistration);

        Task<BaseModel> RequestCode(string deviceAddress, bool isJailbroken = false);

        Task<Notification> CreateDefaultNotificationAsync();

        Task<GenericResponse<Notification>> CreateNotificationAsync(Notification notification);

        /// <summary>
        /// Search calls share paging defaults of at most 100 items starting at offset 0; passing
        /// null leaves the value out of the typed request.
        /// </summary>
        Task<PagedList<LiteNotification>> SearchNotificationsAsync(string query, int? max = 100, int? start = 0);

        Task<Notification> GetNotificationDetailsAsync(string id);

        Task<NotificationInitiationDetails> GetNotificationInitiatorDetailsAsync(string id);

        Task<NotificationInitiationDetails> GetOneStepNotificationInitiationDetailsAsync(Notification notification);

        Task<GenericResponse<Notification>> UpdateNotificationAsync(Notification notification);

        Task<RecipientInfo> GetRecipientDetailsAsync(Recipient recipient);

        Task<GenericResponse<string>> InitiateNotificationAsync(NotificationInitiation notificationInitiation);

        Task<GenericResponse> TerminateNotificationAsync(string id);

        /// <summary>
        /// Voice files are addressed by integer Id, unlike the string Ids used for notifications
        /// and reports.
        /// </summary>
        Task<VoiceFileModel> GetVoiceFileDetailsAsync(int id);

        Task<VoiceStreamModel> GetVoiceFileStreamAsync(int id);

        /// <summary>
        /// Uploads take the model with its metadata and a separate stream carrying the audio
        /// content.
        /// </summary>
        Task<VoiceFileModel> UploadVoiceFileAsync(UploadVoiceFileModel uploadVoiceFileModel, System.IO.Stream stream);

        Task<PagedList<LiteReport>> SearchReportsAsync(string query, int? max = 100, int? start = 0);

        Task<Report> GetReportDetailsAsync(string reportId);

        Task<GroupReport> GetNotificationGroupReportDetailsAsync(string reportId);

        Task<PagedList<Recipient>> SearchRecipientsAsync(string query, int? max = 100, int? start = 0);

        Task<PagedList<Recipient>> SearchIndividualsAsync(string query, int? max = 100, int? start = 0);

        Task<NotificationInitiationDetails> SearchInitiationAdditionalRecipients(string id, string searchText, int searchByTextId);

        Task<PagedList<Recipient>> SearchAdditionalRecipientAsync(AdditionalRecipientSearchModel additionalRecipientSearchModel);

        Task<PagedList<Recipient>> SearchGroupsAsync(string query, int? max = 100, int? start = 0);

        Task<List<Recipient>> GetGroupRecipientsAsync(Recipient recipient);

        /// <summary>
        /// A second group lookup keyed by group name instead of a recipient object.
        /// </summary>
        Task<List<Recipient>> GetGroupRecipientsAsyncV2(string groupName);

        Task<Division> GetDivisionAsync();

        Task<Division> GetDivisionForCreateNotificationAsync();

        Task<Division> GetDivisionForEditNotificationAsync();

        /// <summary>
        /// Refreshing a token needs the environment and can yield several accounts.
        /// </summary>
        Task<GenericResponse<IEnumerable<AuthModel>>> RefreshToken(string environmentType);

        Task Logout(string deviceToken, string userId);
    }
}
