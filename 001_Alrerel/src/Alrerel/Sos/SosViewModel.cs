/*
 * Drives the SOS screen. On init it closes out a pending outgoing call, makes sure location
 * permission is granted, reads the position and reverse-geocodes it into CurrentPlace. CallCommand
 * dials CustomEmergencyNumber if set; otherwise it uses the emergency number of CurrentPlace's
 * country, or opens the country list when neither is known. After dialing it records a new call
 * status, tracks the tap and sends the position. Picking a country in the list sets
 * CustomEmergencyNumber and hides the list; SearchQuery filters the grouped countries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Helpers;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;

namespace Alrerel.Sos
{
    public class SosViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly IIncidentApiService _incidentApiService;
        private readonly IGeolocator _geolocator;
        private readonly IPermissions _permissions;
        private readonly IDeviceService _deviceService;
        private readonly ICountryService _countryService;
        private readonly IPhoneCallStatus _phoneCallStatus;
        private Position _position;
        private bool _initialized;
        private bool _isShowCountryList;
        private bool _isShowLocationRequired;
        private GooglePlaceDetails _currentPlace;
        private string _customEmergencyNumber;
        private string _searchQuery;
        private CountryEmergency _selectedCountry;
        private ObservableCollection<Grouping<string, CountryEmergency>> _countries;

        public SosViewModel(ITracker tracker, INavigationService navigationService, IApiService apiService, IIncidentApiService incidentApiService,
            IUserSettings userSettings, IGeolocator geolocator, IPermissions permissions, IUserDialogs userDialogs, IDeviceService deviceService,
            ICountryService countryService, IPhoneCallStatus phoneCallStatus) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _incidentApiService = incidentApiService;
            _geolocator = geolocator;
            _permissions = permissions;
            _deviceService = deviceService;
            _countryService = countryService;
            _phoneCallStatus = phoneCallStatus;
            // The number starts from the user's CommandCenter setting; a non-blank value makes
            // CallCommand skip the country lookup altogether.
            _customEmergencyNumber = userSettings.CommandCenter;
            Title = Resources.Strings.sos;

            InitCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GetPositionAndAddress();
                Initialized = true;
            });
            // IsLoading is true while InitCommand runs.
            InitCommand.IsExecuting.ToProperty(this, vm => vm.IsLoading, out _isLoading);
            // Failures of permission, geolocation outside GeolocationException, or reverse
            // geocoding reach HandleException here.
            InitCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));

            CallCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Example: with a blank custom number and CurrentPlace.Country "fr", the list
                // entry whose Code equals "FR" in any case gives the number. A null CurrentPlace
                // or an unknown code gives null.
                var number = !string.IsNullOrWhiteSpace(CustomEmergencyNumber) ? CustomEmergencyNumber : EmergencyNumberFor(CurrentPlace?.Country);
                if (number == null)
                {
                    // This tap dials nothing; choosing a country sets CustomEmergencyNumber
                    // through the SelectedCountry subscription, so the next tap dials it.
                    IsShowCountryList = true;
                    return;
                }
                _deviceService.MakePhoneCall(number);
                // A fresh status marks a call under way; GetPositionAndAddress marks it ended on
                // the next init.
                _phoneCallStatus.PhoneOutgoingCallStatus = new PhoneCallStatus();
                _tracker.TrackEvent("Tap SOS Call", new Dictionary<string, string> { { "Number", number } });
                // _position stays null until a position has been read once, so no location is sent
                // before that.
                if (_position != null)
                    await _incidentApiService.SendSosLocation(_position.Latitude, _position.Longitude);
            });
            CallCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true));

            // WhenAnyValue sends the current null query on subscribing, so Countries holds the
            // full grouped list from construction.
            this.WhenAnyValue(vm => vm.SearchQuery).Subscribe(query => Countries = GroupCountries(query));
            // Clearing the selection is ignored. Choosing the same country again raises no change
            // and so does nothing.
            this.WhenAnyValue(vm => vm.SelectedCountry).Where(country => country != null).Subscribe(country =>
            {
                CustomEmergencyNumber = country.Number;
                IsShowCountryList = false;
            });
        }

        public async Task GetPositionAndAddress()
        {
            // The dialer had the screen during the call: once Alrerel is back (resume) the call is over.
            var call = _phoneCallStatus.PhoneOutgoingCallStatus;
            // Only a call not yet ended is replaced, by a new status that keeps HasConnected and
            // sets HasEnded.
            if (call != null && !call.HasEnded)
                _phoneCallStatus.PhoneOutgoingCallStatus = new PhoneCallStatus { HasConnected = call.HasConnected, HasEnded = true };

            // Permission is requested only when not already granted. Any result other than Granted
            // shows the location-required state and leaves _position and CurrentPlace as they
            // were.
            var status = await _permissions.CheckPermissionStatusAsync<LocationPermission>();
            if (status != PermissionStatus.Granted)
                status = await _permissions.RequestPermissionAsync<LocationPermission>();
            IsShowLocationRequired = status != PermissionStatus.Granted;
            if (IsShowLocationRequired)
                return;

            try
            {
                // The position read gives up after 10 seconds. Only a GeolocationException is
                // caught here, clearing CurrentPlace so CallCommand falls back to the custom
                // number or the list; other failures go to InitCommand's handler.
                _position = await _geolocator.GetPositionAsync(TimeSpan.FromSeconds(10));
                CurrentPlace = await _apiService.PlaceReverseGeo(_position.Latitude, _position.Longitude);
            }
            catch (GeolocationException ex)
            {
                _tracker.TrackException(ex, "SOS position");
                CurrentPlace = null;
            }
        }

        private string EmergencyNumberFor(string countryCode)
        {
            // Returns null for a null code or a code not found in the country list.
            return countryCode == null ? null : _countryService.GetCountryEmergencyList().FirstOrDefault(c => string.Equals(c.Code, countryCode, StringComparison.OrdinalIgnoreCase))?.Number;
        }

        private ObservableCollection<Grouping<string, CountryEmergency>> GroupCountries(string query)
        {
            // Countries whose DisplayName contains the query, ignoring case, are grouped by their
            // first letter in upper case. "Algeria" and "Germany" both match "ger" and fall under
            // "A" and "G". A DisplayName must not be empty, or Substring throws.
            return _countryService.GetCountryEmergencyList()
                .Where(c => string.IsNullOrWhiteSpace(query) || c.DisplayName.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList()
                .ToGrouping(c => c.DisplayName.Substring(0, 1).ToUpperInvariant(), c => c, true);
        }

        public ReactiveCommand<Unit, Unit> InitCommand { get; }

        public ReactiveCommand<Unit, Unit> CallCommand { get; }

        public bool Initialized
        {
            get => _initialized;
            set => this.RaiseAndSetIfChanged(ref _initialized, value);
        }

        public bool IsShowCountryList
        {
            get => _isShowCountryList;
            set => this.RaiseAndSetIfChanged(ref _isShowCountryList, value);
        }

        public bool IsShowLocationRequired
        {
            get => _isShowLocationRequired;
            set => this.RaiseAndSetIfChanged(ref _isShowLocationRequired, value);
        }

        public GooglePlaceDetails CurrentPlace
        {
            get => _currentPlace;
            set => this.RaiseAndSetIfChanged(ref _currentPlace, value);
        }

        public string CustomEmergencyNumber
        {
            get => _customEmergencyNumber;
            set => this.RaiseAndSetIfChanged(ref _customEmergencyNumber, value);
        }

        public string SearchQuery
        {
            get => _searchQuery;
            set => this.RaiseAndSetIfChanged(ref _searchQuery, value);
        }

        public CountryEmergency SelectedCountry
        {
            get => _selectedCountry;
            set => this.RaiseAndSetIfChanged(ref _selectedCountry, value);
        }

        public ObservableCollection<Grouping<string, CountryEmergency>> Countries
        {
            get => _countries;
            set => this.RaiseAndSetIfChanged(ref _countries, value);
        }
    }
}
