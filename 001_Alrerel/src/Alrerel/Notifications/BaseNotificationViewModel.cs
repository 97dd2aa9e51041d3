/*
 * Drives the notification editor's action menu: it tracks the notification being edited, offers
 * save and send choices in a popup sheet, and carries out the chosen one. The edited notification
 * arrives through the app state's EditNotification stream and is written back to app state before
 * navigating and after each successful save. OptionsButtonPressed validates the notification and
 * builds a menu whose entries depend on validity and CanInitiate. A selection runs
 * ActionSheetChoice, which may save through the API service, pop pages, or call
 * InitiateNotification to pick the next send page. Validation also fills
 * ResponseOptionErrorLocations with readable names of response option targets that lack text.
 */
using ReactiveUI;
using System;
using System.Threading.Tasks;
using System.Linq;
using Alrerel.Interfaces;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Generic;
using Acr.UserDialogs;
using Alrerel.Controls;
using Alrerel.Helpers;
using Alrerel.ViewModels;
using Xamarin.Forms;
using Alrerel.Models;

namespace Alrerel.Notifications
{
    public class BaseNotificationViewModel : BaseViewModel
    {
        private IUserDialogs _userDialogs;
        private IApiService _apiService;
        /// <summary>
        /// Shared app state that supplies the notification being edited and stores it again after
        /// saves and before navigation; internal, so other types in the assembly can reach it.
        /// </summary>
        internal IAppState _appState;
        /// <summary>
        /// Turns verbiage target values into the readable names collected in
        /// ResponseOptionErrorLocations.
        /// </summary>
        private NotificationHelper notificationHelper = new NotificationHelper();

        /// <summary>
        /// Resolved with no explicit instance, and used only through ?. below, so a missing helper
        /// just means the keyboard is not hidden.
        /// </summary>
        private IKeyboardHelper keyboardHelper;

        /// <summary>
        /// Dependencies passed as null are left to Resolve to supply. The error list must exist
        /// before any validation runs, because ValidateNotificationResponseOptions clears and fills
        /// it rather than creating it.
        /// </summary>
        public BaseNotificationViewModel(ITracker tracker,
            INavigationService navigationService,
            IAppState appState,
            IUserDialogs userDialogs = null,
            IApiService apiService = null
        ) : base(tracker, navigationService)
        {
            _tracker = Resolve(tracker);
            _navigationService = Resolve(navigationService);
            _userDialogs = Resolve(userDialogs);
            _apiService = Resolve(apiService);
            _appState = Resolve(appState);
            keyboardHelper = Resolve<IKeyboardHelper>(null);
            ResponseOptionErrorLocations = new List<string>();

            OptionsButtonPressed = ReactiveCommand.CreateFromTask(() => ShowOptionPanel());

            // Only non-null notifications that differ from the previous one replace
            // EditNotification; the subscription ends when SubscriptionDisposables is disposed.
            _appState.EditNotification.DistinctUntilChanged().Where((x) => x != null)
                .Subscribe((Models.Notification notification) =>
                {
                    EditNotification = notification;
                })
                .DisposeWith(SubscriptionDisposables);
        }

        /// <summary>
        /// Builds the menu from two facts, CanInitiate and the validation result. An invalid
        /// notification gets only close_without_saving in both branches; a valid one gets save,
        /// save_and_exit and close_without_saving, plus send, send_test_to_me and
        /// send_without_saving when CanInitiate is true. The returned task completes when the popup
        /// is pushed, not when a choice is made.
        /// </summary>
        protected Task ShowOptionPanel()
        {
            ActionSheetPopupPage option = null;

            // Validation runs first and also refreshes ResponseOptionErrorLocations when it gets
            // as far as the response option check.
            var isValid = ValidateNotification();

            if (EditNotification.CanInitiate)
            {
                if (isValid)
                {
                    option = new ActionSheetPopupPage(
                        new String[] {
                            Resources.Strings.send,
                            Resources.Strings.send_test_to_me,
                            Resources.Strings.send_without_saving,
                            Resources.Strings.save,
                            Resources.Strings.save_and_exit,
                            Resources.Strings.close_without_saving
                        },
                        Resources.Strings.additional_actions
                    );
                } else {
                    option = new ActionSheetPopupPage(
                        new String[] {
                            Resources.Strings.close_without_saving
                        },
                        Resources.Strings.additional_actions
                    );
                }
            } else if (isValid) {
                option = new ActionSheetPopupPage(
                    new String[] {
                        Resources.Strings.save,
                        Resources.Strings.save_and_exit,
                        Resources.Strings.close_without_saving
                    },
                    Resources.Strings.additional_actions
                );
            } else {
                option = new ActionSheetPopupPage(
                    new String[] {
                        Resources.Strings.close_without_saving
                    },
                    Resources.Strings.additional_actions
                );
            }

            // Each opening subscribes to the new popup's Selected stream; null selections are
            // ignored and choices are handled on the main thread scheduler.
            option.Selected.Where((p) => p != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async (choice) => await ActionSheetChoice(choice))
                .DisposeWith(SubscriptionDisposables);

            keyboardHelper?.HideKeyboard();

            return Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(option);
        }

        /// <summary>
        /// Writes EditNotification into app state before navigating, so app state holds the current
        /// edit when the next page is reached; the remaining flags are passed to Navigate
        /// unchanged.
        /// </summary>
        public async Task NavigateNext(string path,
            Dictionary<string, object> parameters = null,
            bool animate = true,
            bool resetRoot = false,
            bool resetDetail = false,
            bool setNavigation = false,
            bool modal = false)
        {
            _appState.SetState(EditNotification);

            await Navigate(path, parameters, animate, resetRoot, resetDetail, setNavigation, modal);
        }

        /// <summary>
        /// While a popup is open, back closes only the top popup; otherwise the page itself is
        /// popped.
        /// </summary>
        public override async Task OnBack()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                return;
            }

            await NavigatePop(false, true);
        }

        /// <summary>
        /// Matches the chosen label against resource strings, ignoring case, and does nothing for a
        /// label that matches none. Send saves first and initiates only if the save succeeded,
        /// while send_test_to_me and send_without_saving initiate without saving.
        /// close_without_saving and save_and_exit both pop twice and reset app state, the latter
        /// only after a successful save.
        /// </summary>
        private async Task ActionSheetChoice(string choice)
        {
            if (Resources.Strings.close_without_saving.Equals(choice, StringComparison.OrdinalIgnoreCase))
            {
                await NavigatePop(false, true);
                await NavigatePop(false, true);
                _appState.Reset();
            }
            else if (Resources.Strings.save.Equals(choice, StringComparison.OrdinalIgnoreCase))
            {
                if (await UpdateNotification())
                {
                    DisplayToast(Resources.Strings.successful_save);
                }
            }
            else if (Resources.Strings.save_and_exit.Equals(choice, StringComparison.OrdinalIgnoreCase))
            {
                if (await UpdateNotification())
                {
                    DisplayToast(Resources.Strings.successful_save);
                    await NavigatePop(false, true);
                    await NavigatePop(false, true, true);
                    _appState.Reset();
                }
            }
            else if (Resources.Strings.send.Equals(choice, StringComparison.OrdinalIgnoreCase))
            {
                if (await UpdateNotification())
                {
                    await InitiateNotification(EditNotification, SendType.Normal);
                }
            }
            else if (Resources.Strings.send_test_to_me.Equals(choice, StringComparison.OrdinalIgnoreCase))
            {
                await InitiateNotification(EditNotification, SendType.SendToMe);
            }
            else if (Resources.Strings.send_without_saving.Equals(choice, StringComparison.OrdinalIgnoreCase))
            {
                await InitiateNotification(EditNotification, SendType.SendWithoutSaving);
            }
        }

        /// <summary>
        /// Creates the notification when it has no Id and updates it otherwise, showing a loading
        /// indicator for the whole call. Returns true only when a result came back; then
        /// EditNotification becomes the returned copy, a RefreshNotifications message is sent and
        /// app state is updated. Any failure returns false after an alert or HandleException.
        /// </summary>
        private async Task<bool> UpdateNotification()
        {
            Models.Notification result = null;
            using (_userDialogs.Loading())
            {
                try
                {
                    if (EditNotification.Id == null)
                    {
                        var response = await _apiService.CreateNotificationAsync(EditNotification);

                        if (response.Succeeded)
                        {
                            result = response.Result;
                        }
                        else
                        {
                            // A failure with an empty error message is tracked but not alerted
                            // here; it falls through to the null-result check below, which shows
                            // the generic save error instead.
                            _tracker.TrackException(new Exception(response.Error));

                            if (!string.IsNullOrEmpty(response.Error))
                            {
                                await DisplayAlert(response.Error);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        var response = await _apiService.UpdateNotificationAsync(EditNotification);

                        if (response.Succeeded)
                        {
                            result = response.Result;
                        }
                        else
                        {
                            _tracker.TrackException(new Exception(response.Error));
                            if (!string.IsNullOrEmpty(response.Error))
                            {
                                await DisplayAlert(response.Error);
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    await HandleException(ex);
                    return false;
                }

                // Reached with a null result when a call failed without an error message, or
                // succeeded with a null Result.
                if (result == null)
                {
                    await DisplayAlert(Resources.Strings.there_was_an_error_while_saving_the_notification);
                    return false;
                }

                // Later steps use this returned copy, including the Normal send path, which looks
                // up initiation details by the notification's Id.
                EditNotification = result;

                MessagingCenter.Send(this, "RefreshNotifications");
                _appState.SetState(EditNotification);

                return true;
            }
        }

        /// <summary>
        /// Fetches initiation details for the chosen send type, then picks the next modal page from
        /// the placeholders that remain and passes the details under the "item" key.
        /// </summary>
        private async Task InitiateNotification(Models.Notification notification, SendType sendType)
        {
            NotificationInitiationDetails initiateDetails = null;
            Exception exception = null;
            try
            {
                // SendToMe and SendWithoutSaving build details from the notification object
                // itself, while Normal looks them up by Id, so a Normal send needs a notification
                // that has been saved.
                if (sendType == SendType.SendToMe || sendType == SendType.SendWithoutSaving)
                {
                    initiateDetails = await _apiService.GetOneStepNotificationInitiationDetailsAsync(notification);
                }
                else
                {
                    initiateDetails = await _apiService.GetNotificationInitiatorDetailsAsync(notification.Id);
                }

                // A test sent to the current user drops every RECIPIENTS placeholder, so the later
                // pages do not ask for recipients.
                if (sendType == SendType.SendToMe)
                {
                    var recipientsPlaceHolders = initiateDetails.PlaceHolders.Where(x => x.Type == PlaceHolderType.RECIPIENTS).ToList();
                    if (recipientsPlaceHolders.Count > 0)
                    {
                        recipientsPlaceHolders.ForEach((r) =>
                        {
                            initiateDetails.PlaceHolders.Remove(r);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Any failure while fetching or filtering is reported through HandleException, and no
            // page is opened.
            if (exception != null)
            {
                await HandleException(exception, true);
                return;
            }

            initiateDetails.SendType = sendType;

            string path = "notificationinitiatorcomfirmation";

            // Example: no placeholders lead to the confirmation page, [RECIPIENTS] alone to the
            // additional recipients page, and [RECIPIENTS, TEXT] to the detail page, because any
            // non-recipient placeholder selects the detail page.
            if (initiateDetails.PlaceHolders.Count == 0)
            {
                // No placeholders
                path = "notificationinitiatorcomfirmation";
            }
            else if (initiateDetails.PlaceHolders.Any(x => x.Type != PlaceHolderType.RECIPIENTS))
            {
                // Some placeholders except recipients
                foreach (var x in initiateDetails.PlaceHolders)
                {
                    // Required OPTIONS, TEXT and TTS_VOICE placeholders start out valid, and
                    // OPTIONS also takes its default value; optional placeholders and other types
                    // are left unchanged.
                    if (!x.Optional)
                    {
                        switch (x.Type)
                        {
                            case PlaceHolderType.OPTIONS:
                                // Drop down needs explicit valid
                                x.IsValid = true;
                                x.Value = x.DefaultValue;
                                break;
                            case PlaceHolderType.TEXT:
                            case PlaceHolderType.TTS_VOICE:
                                // These control have default values, de valid after initial pass
                                x.IsValid = true;
                                break;
                        }
                    }
                }
                path = "notificationinitiatordetail";
            }
            else
            {
                // Recipients only
                path = "notificationinitiatoradditionalrecipients";
            }

            initiateDetails.FromEdit = true;

            await Navigate(path, new Dictionary<string, object> { { "item", initiateDetails } }, modal: true);
        }

        /// <summary>
        /// Checks in order and stops at the first failure: a non-empty title with a positive
        /// callout window and target, a title passing HasValidMinLength, at least one root verbiage
        /// whose every text is non-blank and of valid length, then the root's response options.
        /// ResponseOptionErrorLocations is refreshed only when that last check is reached.
        /// </summary>
        private bool ValidateNotification()
        {
            var valid = true;
            if (string.IsNullOrEmpty(EditNotification.Title) || EditNotification.Options.CalloutWindow <= 0 || EditNotification.Options.CalloutTarget <= 0)
            {
                valid = false;
            }
            else if (!EditNotificationExtensions.HasValidMinLength(EditNotification.Title))
            {
                valid = false;
            }
            else if (EditNotification.Graph.Root.Verbiage.Count < 1
                || EditNotification.Graph.Root.Verbiage.Any(x => (string.IsNullOrEmpty(x.Text)
                || string.IsNullOrWhiteSpace(x.Text) || !EditNotificationExtensions.HasValidMinLength(x.Text))))
            {
                valid = false;
            }
            else if (!ValidateNotificationResponseOptions(EditNotification.Graph.Root.Options))
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Clears the error list, then for each option with empty verbiage text adds the readable
        /// target name of each empty entry whose locale matches (any locale when locale is null)
        /// and whose target is neither Fax nor Voicemail. Returns true when nothing was added.
        /// Example: an option empty only for Fax adds nothing and passes, while one with an empty
        /// entry for another target adds that name and fails.
        /// </summary>
        public bool ValidateNotificationResponseOptions(List<NotificationGraphNodeChoiceOption> options, string locale = null)
        {
            ResponseOptionErrorLocations.Clear();
            foreach (var option in options)
            {
                if (option.Verbiage.Any((x) => string.IsNullOrEmpty(x.Text)))
                {
                    List<string> invalidResponseLocations = option.Verbiage.Where((x) =>
                        string.IsNullOrEmpty(x.Text) &&
                        x.Locale == (locale ?? x.Locale) &&
                        x.Target != NotificationGraphVerbiageTargets.Fax &&
                        x.Target != NotificationGraphVerbiageTargets.Voicemail
                    ).Select((x) => notificationHelper.HumanizeTargetType(x.Target)).ToList();

                    if (invalidResponseLocations != null && invalidResponseLocations.Count() > 0)
                    {
                        ResponseOptionErrorLocations.AddRange(invalidResponseLocations);
                    }
                }
            }
            return ResponseOptionErrorLocations.Count == 0;
        }

        public ReactiveCommand<Unit, Unit> OptionsButtonPressed { get; private set; }
        private ReactiveCommand<Unit, Unit> SendNotification { get; set; }

        private Models.Notification _EditNotification;

        /// <summary>
        /// Set from the app state stream and replaced after each save; change notification is
        /// raised only when the new value differs.
        /// </summary>
        public Models.Notification EditNotification
        {
            get => _EditNotification;
            set => this.RaiseAndSetIfChanged(ref _EditNotification, value);
        }

        private List<string> _ResponseOptionErrorLocations;
        public List<string> ResponseOptionErrorLocations
        {
            get => _ResponseOptionErrorLocations;
            set => this.RaiseAndSetIfChanged(ref _ResponseOptionErrorLocations, value);
        }
    }
}
