/*
 * Builds a notification initiation request from the details passed under the "item" navigation
 * parameter and sends it through the API service. On success it takes the user to the report the
 * API created. The constructor resolves the services, reads the profile locale and wires two
 * commands. ConfirmNotification copies the id, send type, recipients and placeholder values into a
 * new request, then awaits InitiateNotification under a loading indicator. Close just pops the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;

namespace Alrerel.Notifications
{
    public class NotificationInitiatorConfirmationViewModel : BaseViewModel
    {
        private IApiService _apiService;
        private IUserDialogs _userDialogs;
        private IUserSettings _userSettings;

        public NotificationInitiatorConfirmationViewModel(ITracker tracker = null,
                                                          INavigationService navigationService = null,
                                                          IApiService apiService = null,
                                                          IUserDialogs userDialogs = null,
                                                          IUserSettings userSettings = null)
            : base(tracker ?? Locator.Current.GetService<ITracker>(),
                   navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve<IApiService>(apiService);
            _userDialogs = Resolve<IUserDialogs>(userDialogs);
            _userSettings = Resolve<IUserSettings>(userSettings);
            // Locale is set once here from the stored profile; this view model never rereads it.
            Locale = _userSettings.GetProfile().Locale;

            ConfirmNotification = ReactiveCommand.CreateFromTask(async () =>
            {
                // A fresh request object is filled in rather than sending the details object, so
                // only the fields assigned below reach the API.
                var notificationInitiation = new NotificationInitiation();
                notificationInitiation.NotificationId = this.NotificationInitiation.Id;
                notificationInitiation.Notification = this.NotificationInitiation.Notification;

                var notificationPlaceHolderValues = new List<NotificationPlaceHolderValue>();
                var additionalRecipients = new List<string>();

                // Only the SendToMe send type sets SendToMe to true; every other type, Normal
                // included, sends false.
                if (this.NotificationInitiation.SendType == SendType.SendToMe)
                {
                    notificationInitiation.SendToMe = true;
                }
                else
                {
                    notificationInitiation.SendToMe = false;
                }

                // For Normal sends the copied notification body is cleared, so the request carries
                // only the notification id; other send types keep the body from the details.
                if (this.NotificationInitiation.SendType == SendType.Normal)
                {
                    notificationInitiation.Notification = null;
                }

                // Recipient placeholders feed the AdditionalRecipients list, input placeholders
                // become name/value pairs, and any other type is ignored.
                foreach (var placeHolder in this.NotificationInitiation.PlaceHolders)
                {
                    switch (placeHolder.Type)
                    {
                        case PlaceHolderType.RECIPIENTS:
                            // A RECIPIENTS placeholder without a recipient list adds nothing;
                            // otherwise only the Ids of selected recipients are collected.
                            if (placeHolder.AdditionalRecipients is object)
                            {
                                foreach (var recipient in placeHolder.AdditionalRecipients)
                                {
                                    if (recipient.Selected)
                                    {
                                        additionalRecipients.Add(recipient.Id);
                                    }
                                }
                            }
                            break;
                        case PlaceHolderType.TEXT:
                        case PlaceHolderType.LONG_TEXT:
                            notificationPlaceHolderValues.Add(new NotificationPlaceHolderValue
                            {
                                Name = placeHolder.Name,
                                Value = placeHolder.DefaultValue
                            });
                            break;
                        // DefaultValue "True" or "TRUE" lowercases to "true" and is sent as
                        // "checked"; any other text, such as "false" or "yes", is sent as
                        // "unchecked".
                        case PlaceHolderType.CHECKBOX:
                            //This API needs the exact string 'checked' for a check box.
                            notificationPlaceHolderValues.Add(new NotificationPlaceHolderValue
                            {
                                Name = placeHolder.Name,
                                Value = placeHolder.DefaultValue.ToLower() == "true" ? "checked" : "unchecked"
                            });
                            break;
                        case PlaceHolderType.OPTIONS:
                            foreach (var option in placeHolder.Options)
                            {
                                // The option whose Label matches the placeholder's current Value
                                // supplies its own Value as the sent text. Each duplicate label
                                // adds a separate entry, and if no label matches, the placeholder
                                // is left out.
                                if (option.Label.ToString() == placeHolder.Value.ToString())
                                {
                                    Console.WriteLine("%@", option.Value.ToString());
                                    notificationPlaceHolderValues.Add(new NotificationPlaceHolderValue
                                    {
                                        Name = placeHolder.Name,
                                        Value = option.Value.ToString()
                                    });
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Both arrays are always assigned, and are empty rather than null when nothing was
                // collected.
                notificationInitiation.AdditionalRecipients = additionalRecipients.ToArray();
                notificationInitiation.PlaceHolderValues = notificationPlaceHolderValues.ToArray();
                var result = await InitiateNotification(notificationInitiation);
                // A null result means the call threw or returned nothing. In that case, or when
                // Succeeded is false, the user stays on this page with no navigation or toast.
                if (result != null && result.Item1)
                {
                    // Coming from edit, the user is asked whether to view the report; declining
                    // pops the page instead.
                    if (this.NotificationInitiation.FromEdit)
                    {
                        var choosePage = await _userDialogs.ConfirmAsync(Strings.would_you_like_to_view_the_report, Strings.notification_sent, Strings.yes, Strings.no);

                        if (choosePage)
                        {
                            // The reports list is opened with the detail reset, then the report
                            // detail is opened with the id returned by the API and the
                            // notification's title.
                            await Navigate("reports", null, resetDetail: true);
                            await Navigate("reportdetail", new Dictionary<string, object> { { "id", result.Item2 }, { "title", this.NotificationInitiation.Title } });
                        }
                        else
                        {
                            await NavigatePop(true, true, false);
                        }
                    }
                    else
                    {
                        await Navigate("reports", null, resetDetail: true);
                        await Navigate("reportdetail", new Dictionary<string, object> { { "id", result.Item2 }, { "title", this.NotificationInitiation.Title } });
                    }

                    DisplayToast(Strings.send_success);
                }
            });

            Close = ReactiveCommand.CreateFromTask(async (arg) =>
            {
                await NavigatePop(true, true, false);
            });
        }

        /// <summary>
        /// Returns (Succeeded, Result) when the API answered, or null when it threw or answered
        /// null. Exceptions go to HandleException instead of reaching the caller. A non-empty Error
        /// is shown as an alert even when Succeeded is true.
        /// </summary>
        private async System.Threading.Tasks.Task<Tuple<bool, string>> InitiateNotification(NotificationInitiation notificationInitiation)
        {
            GenericResponse<string> result = null;
            Exception exception = null;

            // The loading indicator stays up until the method returns, including while the
            // exception handler and the error alert run.
            using (_userDialogs.Loading())
            {
                try
                {
                    result = await _apiService.InitiateNotificationAsync(notificationInitiation).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (exception is object)
                {
                    await HandleException(exception);
                }

                if (result is object)
                {
                    if (!string.IsNullOrEmpty(result.Error))
                    {
                        await DisplayAlert(result.Error);
                    }

                    return new Tuple<bool, string>(result.Succeeded, result.Result);
                }

                return null;
            }
        }

        /// <summary>
        /// The navigation parameters are read on every access. A missing parameter dictionary or
        /// "item" key gives null, and a value of another type fails the cast.
        /// </summary>
        public NotificationInitiationDetails NotificationInitiation
        {
            get
            {
                if (NavigationParameters?.ContainsKey("item") != true)
                {
                    return null;
                }

                return (NotificationInitiationDetails)NavigationParameters["item"];
            }
        }

        public ReactiveCommand<Unit, Unit> ConfirmNotification { get; private set; }

        public ReactiveCommand<Unit, Unit> Close { set; get; }

        private bool _HasPlaceholders;
        public bool HasPlaceholders
        {
            get { return _HasPlaceholders; }
            set { this.RaiseAndSetIfChanged(ref _HasPlaceholders, value); }
        }

        private string _Locale;
        public string Locale
        {
            get { return _Locale; }
            set { this.RaiseAndSetIfChanged(ref _Locale, value); }
        }
    }
}
