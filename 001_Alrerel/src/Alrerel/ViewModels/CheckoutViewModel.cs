/*
 * View model for the checkout screen. LoadCurrentLocation builds a check-in place from the stored
 * profile's check-in address, using the first geocoding result's coordinates when there is one,
 * and stores it in Place. Checkout asks the user to confirm, then calls the API, clears the stored
 * check-in, shows a toast, reloads and stores the profile, and resets the detail page to the
 * inbox. Failures from both commands go to HandleException with alerts enabled.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Alrerel.Services;
using Alrerel.Models;
using Alrerel.Interfaces;
using ReactiveUI;
using Splat;
using Acr.UserDialogs;
using Alrerel.Resources;

namespace Alrerel.ViewModels
{
    public class CheckoutViewModel : BaseViewModel
    {
        IApiService _apiService;
        IUserSettings _settingsService;
        CheckInByLatLng _place;
        IPlacesService _placesService;
        IUserDialogs _userDialogs;
        ReactiveCommand<Unit, CheckInByLatLng> _loadCurrentLocation;
        ReactiveCommand<Unit, Unit> _checkout;

        public CheckoutViewModel(ITracker tracker,
                                 INavigationService navigationService,
                                 IApiService apiService,
                                 IUserSettings settings,
                                 IPlacesService placesService,
                                 IUserDialogs userDialogs = null
                                ) : base(tracker, navigationService)
        {
            this._apiService = apiService;
            this._settingsService = settings;
            this._placesService = placesService;
            // Unlike the other services, user dialogs fall back to the locator when none is
            // supplied.
            this._userDialogs = userDialogs ?? Locator.Current.GetService<IUserDialogs>();

            LoadCurrentLocation = ReactiveCommand.CreateFromTask(async () =>
            {
                var profile = _settingsService.GetProfile();

                var address = profile.GetCheckinAddress();
                var result = await _placesService.GetCoordinateForAddress(address);
                // A missing expiration becomes the default value of its type instead of failing.
                var place = new CheckInByLatLng
                {
                    AddressLine1 = address.Address1,
                    City = address.City,
                    State = address.State,
                    Zip = address.Zip,
                    Expiration = address.Expiration.GetValueOrDefault()
                };
                // With null or empty geocoding results the place keeps its unset Lat and Lng; only
                // the first match is ever used.
                if (result?.Count > 0)
                {
                    place.Lat = result[0].Latitude;
                    place.Lng = result[0].Longitude;
                }

                return place;
            });

            // Each successful run replaces Place, which raises change notification for bindings.
            LoadCurrentLocation.Subscribe(place =>
            {
                Place = place;
            });

            // Observing ThrownExceptions stops ReactiveUI's default handler from rethrowing
            // command failures.
            LoadCurrentLocation.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, true);
            });

            Checkout = ReactiveCommand.CreateFromTask(async () =>
            {
                var config = new ConfirmConfig
                {
                    Title = Strings.confirm_checkout,
                    Message = Strings.confirm_checkout_message,
                    CancelText = Strings.cancel,
                    OkText = Strings.ok,
                };

                var result = await _userDialogs.ConfirmAsync(config);

                // Cancelling the confirmation ends the command with nothing changed.
                if (result)
                {
                    _tracker.TrackEvent("Tap checkout");
                    // The local check-in is cleared only after the API checkout succeeds. If any
                    // step throws, later steps are skipped; for example, a failing CheckoutAsync
                    // leaves CheckinByLatLng set and shows no toast.
                    await _apiService.CheckoutAsync();

                    _settingsService.CheckinByLatLng = null;

                    _userDialogs.Toast(new ToastConfig(Strings.successful_checkout)
                    {
                        Duration = TimeSpan.FromSeconds(3)
                    });

                    var profile = await _apiService.GetProfileAsync();
                    _settingsService.SetProfile(profile);

                    // Resetting the detail page without animation makes the inbox the new detail
                    // page rather than pushing onto the checkout page.
                    await Navigate("inbox", animate: false, resetDetail: true);
                }


            });

            Checkout.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, true);
            });
        }

        public CheckInByLatLng Place
        {
            get { return _place; }
            set { this.RaiseAndSetIfChanged(ref _place, value); }
        }

        public ReactiveCommand<Unit, CheckInByLatLng> LoadCurrentLocation
        {
            get { return _loadCurrentLocation; }
            private set { this.RaiseAndSetIfChanged(ref _loadCurrentLocation, value); }
        }

        public ReactiveCommand<Unit, Unit> Checkout
        {
            get { return _checkout; }
            private set { this.RaiseAndSetIfChanged(ref _checkout, value); }
        }
    }
}
