/*
 * Backs a form where the user fills in a notification's placeholders before moving on. The details
 * object arrives in the navigation parameters under "item". RetrieveProperties sets aside the
 * non-recipient placeholders and ties their IsValid flags to FormValid. OnNext validates those
 * placeholders again and, if every required one passes, opens either the additional-recipients
 * page or the confirmation page, passing the same details object along. RetrieveProperties must
 * run after the parameters are set and before OnNext executes, because OnNext validates the
 * collection it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alrerel.ViewModels;
using Xamarin.Forms;
using Alrerel.Interfaces;
using Acr.UserDialogs;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive;
using Splat;
using Alrerel.Models;

namespace Alrerel.Notifications
{
    public class NotificationInitiatorFormViewModel : BaseViewModel
    {
        IApiService _apiService;
        /// <summary>
        /// A missing tracker or navigation service is fetched from the Splat locator before the
        /// base constructor runs; the API service goes through the base Resolve helper.
        /// </summary>
        public NotificationInitiatorFormViewModel(ITracker tracker = null, INavigationService navigationService = null, IUserDialogs userDialogs = null, IApiService apiService = null) : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve<IApiService>(apiService);

            // The bool argument chooses the next page. If validation fails, no navigation happens
            // and the failing placeholders are left marked invalid.
            OnNext = ReactiveCommand.CreateFromTask<bool>(async (hasRecipients) =>
            {
                if (ValidateModel(PlaceHoldersNoRecipients))
                {
                    if (hasRecipients)
                        await Navigate("notificationinitiatoradditionalrecipients", new Dictionary<string, object> { { "item", NotificationInitiationDetails } });
                    else
                        await Navigate("notificationinitiatorcomfirmation", new Dictionary<string, object> { { "item", NotificationInitiationDetails } });
                }
            });

            Close = ReactiveCommand.CreateFromTask(async (_) => { await NavigatePop(false, true); });

        }

        public void RetrieveProperties()
        {
            // Recipient placeholders are kept out of the form, and HasRecipients records whether
            // any were present.
            PlaceHoldersNoRecipients = new ObservableCollectionFast<NotificationPlaceHolder>(NotificationInitiationDetails.PlaceHolders.Where(p => p.Type != PlaceHolderType.RECIPIENTS).ToList());
            HasRecipients = NotificationInitiationDetails.PlaceHolders.Any(p => p.Type == PlaceHolderType.RECIPIENTS);
            // WhenAnyValue emits each placeholder's current IsValid at once, so CombineLatest
            // yields right away and again on every change. FormValid is true only while every flag
            // is true. The subscription is released with SubscriptionDisposables.
            PlaceHoldersNoRecipients.Select(p => p.WhenAnyValue(x => x.IsValid)).CombineLatest()
                .Subscribe(valid => FormValid = valid.All(v => v != false))
                .DisposeWith(SubscriptionDisposables);
        }

        /// <summary>
        /// Starts true, so the form reads as valid until the first combined result arrives.
        /// </summary>
        bool _FormValid = true;
        public bool FormValid
        {
            get { return _FormValid; }
            set { this.RaiseAndSetIfChanged(ref _FormValid, value); }
        }

        public NotificationInitiationDetails NotificationInitiationDetails
        {
            get
            {
                // Returns null when the page was opened without an "item" parameter.
                if (NavigationParameters == null || !NavigationParameters.ContainsKey("item"))
                    return null;
                return (NotificationInitiationDetails)NavigationParameters["item"];
            }
        }

        bool _HasRecipients;
        public bool HasRecipients
        {
            get { return _HasRecipients; }
            set { this.RaiseAndSetIfChanged(ref _HasRecipients, value); }
        }

        string _Description;
        public string Description
        {
            get { return _Description; }
            set { this.RaiseAndSetIfChanged(ref _Description, value); }
        }

        ObservableCollectionFast<NotificationPlaceHolder> _PlaceHoldersNoRecipients;
        public ObservableCollectionFast<NotificationPlaceHolder> PlaceHoldersNoRecipients
        {
            get { return _PlaceHoldersNoRecipients; }
            set { this.RaiseAndSetIfChanged(ref _PlaceHoldersNoRecipients, value); }
        }

        public ReactiveCommand<bool, Unit> OnNext { get; private set; }
        public ReactiveCommand<Unit, Unit> Close { get; private set; }

        /// <summary>
        /// Only required placeholders are checked. TEXT and LONG_TEXT need a non-empty
        /// DefaultValue, and OPTIONS needs a non-null Value. Other types and optional placeholders
        /// keep their current IsValid. The loop goes on after a failure, so all errors are flagged
        /// together. Example: a required TEXT with "" and a required OPTIONS with a value return
        /// false, mark only the TEXT invalid, and through the subscription set FormValid to false.
        /// </summary>
        public bool ValidateModel(ObservableCollectionFast<NotificationPlaceHolder> model)
        {
            var valid = true;
            foreach (var p in model)
            {
                if (!p.Optional)
                    switch (p.Type)
                    {
                        case PlaceHolderType.LONG_TEXT:
                            if (string.IsNullOrEmpty(p.DefaultValue))
                            {
                                p.IsValid = false;
                                valid = false;
                            }
                            else
                                p.IsValid = true;
                            break;
                        case PlaceHolderType.TEXT:
                            if (string.IsNullOrEmpty(p.DefaultValue))
                            {
                                p.IsValid = false;
                                valid = false;
                            }
                            else
                                p.IsValid = true;
                            break;
                        case PlaceHolderType.OPTIONS:
                            if (p.Value == null)
                            {
                                p.IsValid = false;
                                valid = false;
                            }
                            else
                                p.IsValid = true;
                            break;
                    }
            }
            return valid;
        }
    }
}
