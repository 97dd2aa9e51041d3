/*
 * Shows one recipient notification and records the user's reply to it. Initialize runs
 * LoadNotificationDetail, which fetches the detail through GetNotificationDetailWithRetry and
 * retries while the API answers 404. The command's subscriber then fills the bound properties and
 * restores any reply kept in user settings for this NotificationId. Picking an option runs
 * Respond: options with a followup go to Navigate, and others are confirmed, sent with an optional
 * location and, on success, saved to settings so later loads and AckRespondTap can read them back.
 * The notification id, recipient id and list item all come from NavigationParameters, so those
 * parameters must be set before Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Alrerel.Interfaces;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator.Abstractions;
using Alrerel.Models;
using Acr.UserDialogs;
using System.Threading;
using Plugin.Messaging;
using Rg.Plugins.Popup.Services;
using Alrerel.Inbox;
using Alrerel.Resources;
using Alrerel.Services;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Alrerel.Core.Helpers;

namespace Alrerel.ViewModels
{
    public class NotificationViewModel : BaseViewModel, IDisposable
    {
        #region Fields

        private IApiService _apiService;
        private IDeviceService _phoneService;
        private IUserSettings _settings;
        private IGeolocator _geolocator;
        private IUserDialogs _userDialogs;
        private IPermissions _permissions;

        /// <summary>
        /// Holds the result of the most recent location permission check made in Respond, and
        /// starts as Unknown.
        /// </summary>
        PermissionStatus _status = PermissionStatus.Unknown;
        /// <summary>
        /// Created once with the view model. Its token is passed to every load run by
        /// LoadNotificationDetail and is cancelled by CancelGetNotificationDetailTask.
        /// </summary>
        CancellationTokenSource _getNotificationDetailCTS = new CancellationTokenSource();
        /// <summary>
        /// Sets the number of attempts for one load. With 12, a notification that keeps answering
        /// 404 is tried 12 times with a 5 second pause after each, so the load gives up after about
        /// 60 seconds of waiting.
        /// </summary>
        const int RetryCount = 12;
        private bool disposedValue;
        #endregion

        #region Properties

        /// <summary>
        /// Read from NavigationParameters on every access. A missing parameter collection or an
        /// absent "id" key yields an empty string rather than null, so the settings lookups and the
        /// API call keyed by it still receive a string.
        /// </summary>
        public string NotificationId
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("id") ?? false))
                {
                    return "";
                }
                else
                {
                    return NavigationParameters["id"].ToString();
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as NotificationId, for the "recipientId" key.
        /// </summary>
        public string RecipientId
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("recipientId") ?? false))
                {
                    return "";
                }
                else
                {
                    return NavigationParameters["recipientId"].ToString();
                }
            }
        }

        /// <summary>
        /// The list entry passed in by the caller, used for an early Title. An absent key gives
        /// null, and a value of another type makes the hard cast throw InvalidCastException.
        /// </summary>
        public LiteRecipientNotification Item
        {
            get
            {
                if (!(NavigationParameters?.ContainsKey("item") ?? false))
                {
                    return null;
                }
                else
                {
                    return (LiteRecipientNotification)NavigationParameters["item"];
                }
            }
        }

        RecipientNotification _NotificationDetail;
        public RecipientNotification NotificationDetail
        {
            get => _NotificationDetail;
            set => this.RaiseAndSetIfChanged(ref _NotificationDetail, value);
        }

        /// <summary>
        /// True only when the loaded detail has at least one response option. It is set to false
        /// when the load yields null.
        /// </summary>
        bool _ShowResponseHeadline;

        public bool ShowResponseHeadline
        {
            get => _ShowResponseHeadline;
            set => this.RaiseAndSetIfChanged(ref _ShowResponseHeadline, value);
        }

        /// <summary>
        /// Holds the result of the latest send in Respond, so a failed send sets it back to false.
        /// </summary>
        bool _AckResponse;
        public bool AckResponse
        {
            get => _AckResponse;
            set => this.RaiseAndSetIfChanged(ref _AckResponse, value);
        }

        string _TextResponse;

        public string TextResponse
        {
            get => _TextResponse;
            set => this.RaiseAndSetIfChanged(ref _TextResponse, value);
        }

        string _ResponderInitials;

        public string ResponderInitials
        {
            get => _ResponderInitials;
            set => this.RaiseAndSetIfChanged(ref _ResponderInitials, value);
        }

        /// <summary>
        /// Set in UTC when a reply succeeds, or restored from the stored reply on load.
        /// </summary>
        DateTime _RespondedOn;

        public DateTime RespondedOn
        {
            get => _RespondedOn;
            set => this.RaiseAndSetIfChanged(ref _RespondedOn, value);
        }

        public ReactiveCommand<Unit, RecipientNotification> LoadNotificationDetail { get; private set; }
        public ReactiveCommand<NotficationResponseOption, Unit> SelectedActionResponseCommand { get; set; }

        ReactiveCommand<Unit, Unit> _ackRespondTap;

        public ReactiveCommand<Unit, Unit> AckRespondTap
        {
            get => _ackRespondTap;
            private set => this.RaiseAndSetIfChanged(ref _ackRespondTap, value);
        }
        #endregion

        public NotificationViewModel(
            ITracker tracker,
            INavigationService navigationService,
            IApiService apiService,
            IUserDialogs userDialogs,
            IDeviceService phoneService,
            IUserSettings settings, IPermissions permissions, IGeolocator geolocator) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _userDialogs = userDialogs;
            _phoneService = phoneService;
            _settings = settings;
            _geolocator = geolocator;
            _permissions = permissions;

            // Each chosen option runs Respond. Errors it throws reach HandleException through
            // ThrownExceptions instead of ending the command's stream.
            SelectedActionResponseCommand = ReactiveCommand.CreateFromTask<NotficationResponseOption>(async p => { await Respond(p); });

            SelectedActionResponseCommand.ThrownExceptions.Subscribe(
                async ex => await HandleException(ex));

            LoadNotificationDetail = ReactiveCommand.CreateFromTask(async _ => await GetNotificationDetail(_getNotificationDetailCTS.Token));
            // StartWith(false) gives IsLoading a value before the first execution, and the
            // property then follows each run of the load.
            LoadNotificationDetail.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading);
            LoadNotificationDetail.ThrownExceptions.Subscribe(
                async ex => await HandleException(ex));
            // Runs after every completed load, including the null that GetNotificationDetail
            // returns on a 404, a cancellation or a handled error.
            LoadNotificationDetail.Subscribe(detail =>
            {
                if (detail == null)
                {
                    ShowResponseHeadline = false;
                    return;
                }

                // A reply saved by Respond under this NotificationId is shown again, so reopening
                // an answered notification keeps its text, initials and time.
                var existingResponse = _settings.GetNotificationResponse(NotificationId);
                if (existingResponse != null)
                {
                    ResponderInitials = GetLoggedInUserInitials();
                    TextResponse = existingResponse.Text;
                    RespondedOn = existingResponse.RespondedOn;
                }

                NotificationDetail = detail;
                // The server title replaces the early one taken from Item.
                Title = NotificationDetail.Title;
                if (NotificationDetail.Options != null && NotificationDetail.Options.Count > 0)
                {
                    ShowResponseHeadline = true;
                }
                else
                {
                    ShowResponseHeadline = false;
                }
            });

            // Redials only when the stored reply for this notification was a CallBridge option,
            // using its Data as the number. Any other reply, or no stored reply, does nothing.
            AckRespondTap = ReactiveCommand.Create(() =>
            {
                var notificationResponse = _settings.GetNotificationResponse(NotificationId);
                if (notificationResponse != null && notificationResponse.OptionType == NotificationResponseOptionType.CallBridge)
                {
                    _phoneService.MakePhoneCall(notificationResponse.Data);
                    _tracker.TrackEvent("Tap Call Bridge Call Success");
                }
            });

            // Emits the given followup view model unchanged, so observers of Navigate receive it.
            // ShowFollowUp is its caller here.
            Navigate = ReactiveCommand.CreateFromObservable<NotificationFollowupViewModel, NotificationFollowupViewModel>(
          x =>
          {
              return Observable.Return(x);
          });

        }

        /// <summary>
        /// Sets the list title at once so the page has a heading while LoadNotificationDetail runs.
        /// Awaiting Execute returns once the load finishes.
        /// </summary>
        public override async Task Initialize()
        {
            Title = Item?.Title;
            await LoadNotificationDetail.Execute();
        }

        /// <summary>
        /// Wraps the retry loop and turns failures into a null result. Cancellation and disposal
        /// are only written to the console, and a 404 ApiException is dropped silently. Other
        /// errors are shown through HandleException and tracked. Because none of these cases is
        /// rethrown, they do not reach the command's ThrownExceptions.
        /// </summary>
        private async Task<RecipientNotification> GetNotificationDetail(CancellationToken cancellationToken)
        {
            _tracker.TrackEvent("Seldania_Logs GetNotificationDetail Called");

            if (Item != null)
            {
                Title = Item.Title;
            }
            
            try
            {
                return await GetNotificationDetailWithRetry(RetryCount, cancellationToken);
            }
            catch (ApiException apiEx)
            {
                if (apiEx.StatusCode != HttpStatusCode.NotFound)
                {
                    await this.HandleException(apiEx, true, true, false, true);
                    this._tracker.TrackException(apiEx);
                }
            }
            catch (Exception apiEx)
            {
                if (apiEx is OperationCanceledException || apiEx is ObjectDisposedException)
                {
                    Console.WriteLine("GetNotificaitonDetail: Task was cancelled");
                }
                else
                {
                    await this.HandleException(apiEx);
                    this._tracker.TrackException(apiEx);
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the detail and treats a 404 as not ready yet: each 404 waits 5 seconds and calls
        /// this method again with one fewer retry. Trace with 12: attempts at 12, 11 and on down to
        /// 1 all answer 404, then the call with 0 throws Exception(Strings.not_found), which
        /// GetNotificationDetail reports. A null detail without an exception returns null at once
        /// with no retry, and any other ApiException is rethrown to the caller.
        /// </summary>
        private async Task<RecipientNotification> GetNotificationDetailWithRetry(int retryRemaining, CancellationToken cancellationToken)
        {

            _tracker.TrackEvent("Seldania_Logs", new Dictionary<string, string>
            {
                { "Method : ", "GetNotificationDetailWithRetry" },
                { "retryRemaining : ", retryRemaining.ToString() }
            });
            if (retryRemaining <= 0)
            {
                throw new Exception(Strings.not_found);
            }

            // Cancellation is checked only here, at the start of each attempt. The
            // OperationCanceledException it raises is caught by GetNotificationDetail.
            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            try
            {
                // When no push token is stored, a fixed fallback string is sent, so the API call
                // never receives null.
                var pushToken = _settings.GetPushTokenOrDefault();
                if (pushToken == null)
                {
                    pushToken = "00000000000000000000000000000000000000000000000000000000000000000000000000000000";
                }

                _tracker.TrackEvent("Seldania_Logs", new Dictionary<string, string>
                {
                    { "Method : ", "GetNotificationDetailWithRetry" },
                    { "pushToken : ", pushToken.Length > 0 ? "present" : "empty" }
                });

                // Both NotificationId and the push token go to the API, and an empty
                // NotificationId is passed unchanged.
                var detail = await _apiService.GetRecipientNotificationDetailsAsync(
                    NotificationId, pushToken).ConfigureAwait(false);
                
                if (detail != null)
                {
                    _tracker.TrackEvent("Seldania_Logs", new Dictionary<string, string>
                    {
                        { "Method : ", "GetNotificationDetailWithRetry" },
                        { "result : ", detail.Id }
                    });
                    return detail;
                }
			    _tracker.TrackEvent("Seldania_Logs", new Dictionary<string, string>
				{
					{ "Method : ", "GetNotificationDetailWithRetry" },
					{ "result : ", "null" }
				});
			}
            catch (ApiException e)
			{
				_tracker.TrackException(e, "Seldania_Logs");
                // attempt to retry only if we receive a 404, otherwise rethrow
                if (e.StatusCode == HttpStatusCode.NotFound)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5)); // wait 5 seconds, then try again
                    return await GetNotificationDetailWithRetry(--retryRemaining, cancellationToken);
                }
                else
                {
                    throw e;
                }
            }
            return null;
        }


        /// <summary>
        /// Cancels the shared token. Exceptions from Cancel are tracked and swallowed, so callers
        /// never see them.
        /// </summary>
        public void CancelGetNotificationDetailTask()
        {
            try
            {
                _getNotificationDetailCTS.Cancel();
            }
            catch (Exception ex)
            {
                _tracker.TrackException(ex);
            }
        }

        /// <summary>
        /// Shows a loading dialog for the length of the API call. The using block closes it when
        /// the call returns or throws, and the reply's Success flag becomes the result.
        /// </summary>
        private async Task<bool> SendNotificationResponse(NotficationResponseOption notificationResponse,
            NotificationResponse newResponse)
        {
            _tracker.TrackEvent("Tap Response Action - " + notificationResponse.OptionType.ToString());
            using (_userDialogs.Loading(""))
            {
                var result = await _apiService
                    .SendRecipientNotifcationResponseAsync(newResponse)
                    .ConfigureAwait(false);
                return result.Success;
            }
        }

        /// <summary>
        /// Options with a followup skip confirmation and sending and go to ShowFollowUp. Other
        /// options need the user's confirmation, and cancelling it leaves everything unchanged.
        /// </summary>
        private async Task Respond(NotficationResponseOption notificationResponse)
        {
            if (notificationResponse.Followup != null) { await ShowFollowUp(notificationResponse); return; }

            if(await _userDialogs.ConfirmAsync(notificationResponse.Text, Strings.confirm_response, Strings.ok, Strings.cancel))
            {
                var newResponse = new NotificationResponse
                {
                    NotificationId = NotificationDetail.Id,
                    RecipientId = NotificationDetail.RecipientId,
                    DeviceAddress = _settings.GetPushTokenOrDefault(),
                    UserAgent = App.Instance.RuntimeUserAgent,
                    Response = notificationResponse.Index,
                    Context = NotificationDetail.Context
                };

                // get current location
                _status = await PermissionHelper.CheckLocationPermissions();
                // Location is attached only when permission is granted and a last known position
                // exists. Otherwise Lat and Lng keep their default values.
                if (_status == PermissionStatus.Granted)
                {
                    var position = await _geolocator.GetLastKnownLocationAsync();
                    if (position != null)
                    {
                        newResponse.Lat = position.Latitude;
                        newResponse.Lng = position.Longitude;
                    }
                }

                bool sendNotificationResponseSuccess;
                // For CallBridge the call is placed before the reply is sent, so the dial happens
                // even if sending later fails.
                if (notificationResponse.OptionType == NotificationResponseOptionType.CallBridge)
                {
                    _phoneService.MakePhoneCall(notificationResponse.Data);
                    sendNotificationResponseSuccess = await SendNotificationResponse(notificationResponse, newResponse);
                    AckResponse = sendNotificationResponseSuccess;
                }
                else
                {
                    sendNotificationResponseSuccess = await SendNotificationResponse(notificationResponse, newResponse);
                    AckResponse = sendNotificationResponseSuccess;
                }
                // On success the reply is stored per NotificationId, which the load subscriber and
                // AckRespondTap later read back. The same UTC time is written to both the option
                // and RespondedOn.
                if (AckResponse)
                {
                    TextResponse = notificationResponse.Text;
                    ResponderInitials = GetLoggedInUserInitials();
                    RespondedOn = notificationResponse.RespondedOn = DateTime.UtcNow;
                    _settings.SetNotificationResponse(NotificationId, notificationResponse);
                }
                else
                {
                    // A failure is tracked with the ids and the chosen index, and a toast shows
                    // for 3 seconds. Nothing is saved, so the user can choose again.
                    _tracker.TrackEvent("API send notification failed",
                        new Dictionary<string, string>
                        {
                            {"NotificationId", _NotificationDetail.Id},
                            {"RecipientId", _NotificationDetail.RecipientId},
                            {"UserAgent", App.Instance.RuntimeUserAgent.ToString()},
                            {"Response", notificationResponse.Index.ToString()}
                        });
                    _userDialogs.Toast(new ToastConfig(Strings.error_updating_response)
                    {
                        Duration = TimeSpan.FromSeconds(3)
                    });
                }
            }
        }

        /// <summary>
        /// Records the chosen option in NotificationDetail.Responses under its OptionHistoryId,
        /// replacing any earlier choice for that key. It then hands the detail and the followup to
        /// a new NotificationFollowupViewModel through Navigate. Nothing is sent to the API here.
        /// </summary>
        private async Task ShowFollowUp(NotficationResponseOption notificationResponse)
        {
            NotificationDetail.Responses[notificationResponse.OptionHistoryId] = new NotificationChosenResponse()
            { Response = notificationResponse.Index, Text = notificationResponse.Text };

            await Navigate.Execute(new NotificationFollowupViewModel(NotificationDetail, notificationResponse.Followup));
        }

        /// <summary>
        /// Returns an empty string when no profile is stored or the profile has no initials.
        /// </summary>
        private string GetLoggedInUserInitials()
        {
            return _settings.GetProfile()?.Initials ?? string.Empty;
        }

        private ReactiveCommand<NotificationFollowupViewModel, NotificationFollowupViewModel> _Navigate;
        public ReactiveCommand<NotificationFollowupViewModel, NotificationFollowupViewModel> Navigate
        {
            get => _Navigate;
            set => this.RaiseAndSetIfChanged(ref _Navigate, value);
        }

        #region cleanup
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
