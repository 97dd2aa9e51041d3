/*
 * Drives one step of a notification's follow-up questionnaire, shown as free text, a single typed
 * field (such as a phone number or a time) or a list of options. Each step writes its answer into
 * the shared Notification.Responses dictionary, keyed by option history id. It then either builds
 * a view model for the next follow-up around the same notification and passes it out through
 * Navigate, or submits every collected answer at once. A validation subscription watches the typed
 * text and the selected option and decides whether Next or Submit is offered. Submission attaches
 * the last known location when permission is granted, and on success saves a summary of the
 * answers and returns to the inbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;
using Acr.UserDialogs;
using Alrerel.Resources;
using Alrerel.Core.Helpers;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace Alrerel.Inbox
{
    public class NotificationFollowupViewModel : BaseViewModel
    {
        IApiService _apiService;
        IDeviceService _phoneService;
        IUserSettings _settings;
        IGeolocator _geolocator;
        IUserDialogs _userDialogs;
        private PermissionStatus _status;
        /// <summary>
        /// Any service not passed in is resolved from the Splat locator, so tests can inject fakes
        /// while the app uses registered instances.
        /// </summary>
        public NotificationFollowupViewModel(RecipientNotification notification, NotificationResponseFollowup followUp, ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null, IDeviceService phoneService = null, IUserSettings settings = null, IGeolocator geolocator = null) : base(tracker ?? Splat.Locator.Current.GetService<ITracker>(), navigationService ?? Splat.Locator.Current.GetService<INavigationService>())
        {
            _apiService = apiService ?? Splat.Locator.Current.GetService<IApiService>();
            _userDialogs = userDialogs ?? Splat.Locator.Current.GetService<IUserDialogs>();
            _phoneService = phoneService ?? Splat.Locator.Current.GetService<IDeviceService>();
            _settings = settings ?? Splat.Locator.Current.GetService<IUserSettings>();
            _geolocator = geolocator ?? Splat.Locator.Current.GetService<IGeolocator>();

            Notification = notification;
            CurrentItem = followUp;
            ShowNext = false;
            ShowSubmit = false;

            // The three Show flags are set once per step; a null followUp or FreeForm makes all of
            // them false, since a null Count compared with 0 is false.
            ShowFreeForm = followUp?.FreeForm != null && followUp?.FreeForm?.FreeFormType == NotificationFreeFormType.Text;
            ShowSingleText = followUp?.FreeForm != null && followUp?.FreeForm?.FreeFormType != NotificationFreeFormType.Text;
            ShowOptions = followUp?.Options?.Count > 0;

            // Navigate only echoes the view model it is given, so observers of its results receive
            // each next step.
            Navigate = ReactiveCommand.CreateFromObservable((NotificationFollowupViewModel x) => Observable.Return(x));
            // Navigate to next Followup if available
            NextCommand = ReactiveCommand.CreateFromTask(async () => 
            {
                SetResponse();
                // The selected option's follow-up wins over the free-form one; the new step reuses
                // Notification, so answers from earlier steps travel with it.
                await Navigate.Execute(new NotificationFollowupViewModel(Notification, SelectedOption?.Followup ?? CurrentItem?.FreeForm?.Followup));
            });
            // Errors from each command go to HandleException instead of ending the command's
            // stream.
            NextCommand.ThrownExceptions.Subscribe(async ex => 
            {
                await HandleException(ex);
            });

            SubmitCommand = ReactiveCommand.CreateFromTask(async () => 
            {
                SetResponse();
                await SubmitResponse();
            });

            SubmitCommand.ThrownExceptions.Subscribe(async ex => 
            {
                await HandleException(ex);
            });

            // Handle selecting option
            OptionSelected = ReactiveCommand.Create((NotficationResponseOption p) =>
            {
                SelectedOption = p;
                foreach (var option in CurrentItem.Options)
                {
                    option.Selected = option.Text.Equals(p.Text);
                }
            }, null, RxApp.MainThreadScheduler);
            
            OptionSelected.ThrownExceptions.Subscribe(async ex => 
            {
                await HandleException(ex);
            });

            // For a phone number field the single text needs at least 10 characters, so a
            // 9-character entry keeps both buttons hidden; otherwise any non-empty text or a
            // selected option is enough. ShowSingleText being true guarantees FreeForm is not null
            // before its type is read.
            this.WhenAnyValue(
                e => e.FreeFormText, e => e.SingleText, e => e.SelectedOption, 
                (freeFormText, singleText, option) => 
                    {
                        return (ShowSingleText && CurrentItem.FreeForm.FreeFormType == NotificationFreeFormType.PhoneNumber) ? singleText?.Length > 9 : !string.IsNullOrEmpty(freeFormText) || !string.IsNullOrEmpty(singleText) || option != null;
                    })
            .Subscribe(v =>
            {
                // A valid answer shows Next when a follow-up exists after it and Submit otherwise,
                // so Next and Submit are never true together.
                ShowNext = v && (CurrentItem?.FreeForm?.Followup != null || SelectedOption?.Followup != null);
                ShowSubmit = v && !ShowNext;
            });
        }

        /// <summary>
        /// Sends the answers gathered across all steps in one request; the loading dialog covers
        /// the permission check, location lookup and API call, and closes when the using block
        /// ends, even if one of them throws.
        /// </summary>
        private async Task SubmitResponse()
        {
            _tracker.TrackEvent("Tap Submit Follow Up");
            BaseModel SendResponseResults = new BaseModel();
            var newResponse = new NotificationResponse
            {
                NotificationId = Notification.Id,
                RecipientId = Notification.RecipientId,
                DeviceAddress = _settings.GetPushTokenOrDefault(),
                UserAgent = App.Instance.RuntimeUserAgent,
                Context = Notification.Context
            };

            using (_userDialogs.Loading(""))
            {
                // Location is optional: Lat and Lng are only filled when permission is granted and
                // a last known position exists.
                _status = await PermissionHelper.CheckLocationPermissions();
                if (_status == PermissionStatus.Granted)
                {
                    var location = await _geolocator.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        newResponse.Lat = location.Latitude;
                        newResponse.Lng = location.Longitude;
                    }
                }

                // Write responses
                newResponse.ChosenResponses = Notification.Responses.Select(k => k.Value).ToArray();

                SendResponseResults = await _apiService.SendRecipientNotifcationResponseAsync(newResponse);
            }

            // Write to the disk the last notification answer 
            if (SendResponseResults.Success)
            {
                var response = new NotficationResponseOption
                {
                    RespondedOn = DateTime.UtcNow,
                    Text = String.Join("\n", Notification.Responses.Select(k => k.Value.Text).ToArray())
                };

                _settings.SetNotificationResponse(Notification.Id, response);
                await base.Navigate("inbox", resetDetail: true);
            }
            else
            {
                // On failure the user stays on this step and can submit again; the tracked event
                // carries the notification id, recipient id and user agent.
                _tracker.TrackEvent("API send notification failed", new Dictionary<string, string> { { "NotificationId", Notification.Id }, { "RecipientId", Notification.RecipientId }, { "UserAgent", App.Instance.RuntimeUserAgent.ToString() } });
                _userDialogs.Toast(new ToastConfig(Strings.error_updating_response) { Duration = TimeSpan.FromSeconds(3) });
            }
        }

        /// <summary>
        /// Builds this step's answer and stores it in Notification.Responses; the indexer
        /// assignment replaces any earlier answer with the same option history id, so repeating a
        /// step overwrites rather than duplicates.
        /// </summary>
        private void SetResponse()
        {
            var optionHistoryId = "";
            var response = new NotificationChosenResponse();

            // Add response for freeform text type
            if (ShowFreeForm || ShowSingleText)
            {
                optionHistoryId = CurrentItem.FreeForm.OptionHistoryId;
                // SingleText takes priority over FreeFormText; Text starts as the same value and
                // is changed below for times and selected options.
                response.FreeForm = SingleText ?? FreeFormText;
                response.Text = response.FreeForm;
                if (CurrentItem.FreeForm.FreeFormType == NotificationFreeFormType.Time)
                {
                    // Times are stored as 24-hour "hh:mm" but shown in 12-hour form: 14:30 gives
                    // FreeForm "14:30" and Text "02:30 PM" under an English culture.
                    response.FreeForm = SingleTextTime.ToString(@"hh\:mm");
                    var formatTimeSpan = DateTime.Today.Add(SingleTextTime);
                    response.Text = formatTimeSpan.ToString("hh:mm tt");
                }
            }

            // Add response for choice
            if (SelectedOption != null)
            {
                // A selected option overrides the key and Text, while any FreeForm value set above
                // stays in the same response.
                optionHistoryId = SelectedOption.OptionHistoryId;

                response.Response = SelectedOption.Index;
                response.Text = SelectedOption.Text;
            }

            Notification.Responses[optionHistoryId] = response;
        }

        RecipientNotification _Notification;
        public RecipientNotification Notification
        {
            get => _Notification;
            set => this.RaiseAndSetIfChanged(ref _Notification, value);
        }

        NotificationResponseFollowup _currentItem;
        public NotificationResponseFollowup CurrentItem
        {
            get => _currentItem;
            set => this.RaiseAndSetIfChanged(ref _currentItem, value);
        }

        
        ReactiveCommand<NotificationFollowupViewModel, NotificationFollowupViewModel> _Navigate;
        public ReactiveCommand<NotificationFollowupViewModel, NotificationFollowupViewModel> Navigate
        {
            get => _Navigate;
            set => this.RaiseAndSetIfChanged(ref _Navigate, value);
        }

        ReactiveCommand<Unit, Unit> _Next;
        public ReactiveCommand<Unit, Unit> Next
        {
            get => _Next;
            set => this.RaiseAndSetIfChanged (ref _Next, value);
        }

        bool _ShowNext;
        public bool ShowNext
        {
            get => _ShowNext;
            set => this.RaiseAndSetIfChanged(ref _ShowNext, value);
        }

        bool _ShowSubmit;
        public bool ShowSubmit
        {
            get => _ShowSubmit;
            set => this.RaiseAndSetIfChanged(ref _ShowSubmit, value);
        }

        bool _ShowFreeForm;
        public bool ShowFreeForm
        {
            get => _ShowFreeForm;
            set => this.RaiseAndSetIfChanged(ref _ShowFreeForm, value);
        }

        bool _ShowSingleText;
        public bool ShowSingleText
        {
            get => _ShowSingleText;
            set => this.RaiseAndSetIfChanged(ref _ShowSingleText, value);
        }
        
        bool _ShowOptions;
        public bool ShowOptions
        {
            get => _ShowOptions;
            set => this.RaiseAndSetIfChanged(ref _ShowOptions, value);
        }

        string _FreeFormText;
        public string FreeFormText
        {
            get => _FreeFormText;
            set => this.RaiseAndSetIfChanged(ref _FreeFormText, value);
        }

        string _SingleText;
        public string SingleText
        {
            get => _SingleText;
            set => this.RaiseAndSetIfChanged(ref _SingleText, value);
        }

        /// <summary>
        /// Only read when the free-form type is Time.
        /// </summary>
        TimeSpan _SingleTextTime;
        public TimeSpan SingleTextTime
        {
            get => _SingleTextTime;
            set => this.RaiseAndSetIfChanged(ref _SingleTextTime, value);
        }

        /// <summary>
        /// Both commands call SetResponse first, so the current step's answer is recorded before
        /// navigating or submitting.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NextCommand { get; set; }
        public ReactiveCommand<Unit, Unit> SubmitCommand { get; set; }
        public ReactiveCommand<NotficationResponseOption, Unit> OptionSelected { get; set; }

        /// <summary>
        /// Set by OptionSelected; it feeds validation and decides which follow-up Next opens.
        /// </summary>
        NotficationResponseOption _selectedOption;
        public NotficationResponseOption SelectedOption
        {
            get => _selectedOption;
            set => this.RaiseAndSetIfChanged(ref _selectedOption, value);
        }
    }
}
