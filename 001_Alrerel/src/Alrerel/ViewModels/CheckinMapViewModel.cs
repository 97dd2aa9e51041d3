/*
 * View model for a map screen where the user chooses a place, either from the device position,
 * from throttled place-search results, or from a dropped pin that is reverse-geocoded into an
 * address. The constructor only stores services; RegisterObservables builds every command and
 * subscription and must run before any command is used. DropPinPlace and CurrentPlace are the
 * shared state that the search, pin and location paths write and that NextCommand passes on when
 * navigating. GetPosition records the permission status in _status, which GoToSettingsCommand
 * later reads to choose a settings screen.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Core.Helpers;
using Alrerel.Interfaces;
using Alrerel.Models;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ReactiveUI;

using Xamarin.Forms;
using Strings = Alrerel.Resources.Strings;

namespace Alrerel.ViewModels
{
    public class CheckinMapViewModel : BaseViewModel
    {
		IApiService _apiService;
        IGeolocator _geolocator;
        IPermissions _permissions;
        IUserDialogs _userDialogs;
        IDeviceService _phoneService;
        /// <summary>
        /// Starts as Unknown and is overwritten on each GetPosition call, so GoToSettingsCommand
        /// acts on the status from the most recent check.
        /// </summary>
        private PermissionStatus _status = PermissionStatus.Unknown;
        private string _searchQuery;
        private ObservableCollectionFast<PlacesAutoCompletePrediction> _searchResults;
        private ReactiveCommand<Unit, Unit> _menuCommand;
        private ReactiveCommand<string, List<PlacesAutoCompletePrediction>> _searchCommand;
        private ReactiveCommand<Unit, Unit> _nextCommand;
        private ReactiveCommand<Unit, Unit> _loadCurrentLocationCommand;
        /// <summary>
        /// Both reverse-geocode commands run the same API call; they differ only in their
        /// subscribers, so a map pin updates DropPinPlace alone while the device location updates
        /// both CurrentPlace and DropPinPlace.
        /// </summary>
        private ReactiveCommand<Coordinate, GooglePlaceDetails> GetAddressCommand { get; set; }
        private ReactiveCommand<Coordinate, GooglePlaceDetails> GetCurrentAddressCommand { get; set; }
        /// <summary>
        /// Written only after a successful geolocator fix, so a later failed or skipped lookup
        /// leaves the earlier position in place.
        /// </summary>
        public Position CurrentPosition { get; set; }
        bool _isShowLocationRequired;
        public string SearchQuery
        {
            get
            {
                return _searchQuery;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _searchQuery, value);
            }
        }
        public ObservableCollectionFast<PlacesAutoCompletePrediction> SearchResults
        {
            get
            {
                return _searchResults;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _searchResults, value);
            }
        }
        
        public ReactiveCommand<Unit, Unit> MenuCommand
        {
            get
            {
                return _menuCommand;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _menuCommand, value);
            }
        }
        public ReactiveCommand<string, List<PlacesAutoCompletePrediction>> SearchCommand
        {
            get
            {
                return _searchCommand;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _searchCommand, value);
            }
        }
        
        public ReactiveCommand<Unit, Unit> NextCommand
        {
            get
            {
                return _nextCommand;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _nextCommand, value);
            }
        }
        public ReactiveCommand<Unit, Unit> LoadCurrentLocationCommand
        {
            get
            {
                return _loadCurrentLocationCommand;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _loadCurrentLocationCommand, value);
            }
        }
        public bool IsShowLocationRequired
        {
            get
            {
                return _isShowLocationRequired;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _isShowLocationRequired, value);
            }
        }
        public ReactiveCommand<Unit, Unit> InitCommand { get; set; }
        Coordinate _Center;
		public Coordinate Center
		{
			get { return _Center; }
			set { this.RaiseAndSetIfChanged(ref _Center, value); }
		}
        bool _ShowLocationIcon;
		public bool ShowLocationIcon
		{
			get { return _ShowLocationIcon; }
			set { this.RaiseAndSetIfChanged(ref _ShowLocationIcon, value); }
		}
        bool _CanShowLocation;
        public bool CanShowLocation
        {
            get { return _CanShowLocation; }
            set { this.RaiseAndSetIfChanged(ref _CanShowLocation, value); }
        }
        PlacesAutoCompletePrediction _selectedItem;
        public PlacesAutoCompletePrediction SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedItem, value);
            }
        }

        GooglePlaceDetails _dropPinPlace;

		public GooglePlaceDetails DropPinPlace
		{
			get { return _dropPinPlace; }
			set { this.RaiseAndSetIfChanged(ref _dropPinPlace, value); }
		}

        GooglePlaceDetails _currentPlace;

        public GooglePlaceDetails CurrentPlace
        {
            get { return _currentPlace; }
            set { this.RaiseAndSetIfChanged(ref _currentPlace, value); }
        }

        /// <summary>
        /// Reads false until RegisterObservables assigns _isExecuting.
        /// </summary>
        public bool IsExecuting
        {
            get { return _isExecuting?.Value ?? false; }
        }
        /// <summary>
        /// Assigned twice in RegisterObservables; the final value tracks LoadCurrentLocationCommand
        /// or InitCommand running.
        /// </summary>
        public ObservableAsPropertyHelper<bool> _isExecuting;

        private bool _initialized;
		public bool Initialized
		{
			get { return _initialized; }
			set { this.RaiseAndSetIfChanged(ref _initialized, value);}
		}

        Coordinate _DroppedLocation;
		public Coordinate DroppedLocation
		{
			get { return _DroppedLocation; }
			set { this.RaiseAndSetIfChanged(ref _DroppedLocation, value); }
		}
        private ReactiveCommand<Unit, Unit> _goToSettingsCommand;
        public ReactiveCommand<Unit, Unit> GoToSettingsCommand
        {
            get
            {
                return _goToSettingsCommand;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref _goToSettingsCommand, value);
            }
        }

        /// <summary>
        /// Commands stay null here; RegisterObservables creates them. SearchResults is created now
        /// so the later subscribers and Next can reset or clear it.
        /// </summary>
        public CheckinMapViewModel(ITracker tracker, INavigationService navigationService, IApiService apiService, IGeolocator geolocator, IPermissions permissions, IUserDialogs userDialogs, IDeviceService phoneService) : base(tracker, navigationService)
        {
            _apiService = apiService;
            _geolocator = geolocator;
            _permissions = permissions;
            _userDialogs = userDialogs;
            _phoneService = phoneService;
            ShowLocationIcon = true;
            SearchResults = new ObservableCollectionFast<PlacesAutoCompletePrediction>();
        }

        /// <summary>
        /// Route that NextCommand navigates to; virtual so a derived view model can send the chosen
        /// place elsewhere.
        /// </summary>
        protected virtual string NextCommandTargetPage {
            get {
                return "checkinduration";
            }
        }

        /// <summary>
        /// A null or empty route makes MenuCommand return without navigating.
        /// </summary>
        protected virtual string MenuCommandTargetPage {
            get {
                return null;
            }
        }

        public override void RegisterObservables()
        {
            Func<string, Task<List<PlacesAutoCompletePrediction>>> getPlaces = async (searchQuery) =>
            {
                _tracker.TrackEvent("Search Places");
                return await _apiService.AutoCompleteLocations(searchQuery);
            };

            // Emits true only for a non-empty query, and only on changes, so typing more letters
            // does not re-trigger the canExecute chain.
            var showLocationParamsValid = this.WhenAnyValue(vm => vm.SearchQuery).Select(searchQuery => !string.IsNullOrEmpty(searchQuery)).DistinctUntilChanged();

			// SearchCommand can run only with a query and while not already running. The
			// WhenAnyObservable on SearchCommand itself resolves once the property is assigned.
			SearchCommand = ReactiveCommand.CreateFromTask(getPlaces, showLocationParamsValid.CombineLatest(this.WhenAnyObservable(x => x.SearchCommand.IsExecuting).DistinctUntilChanged(), (hasSearchQuery, isExecuting) => hasSearchQuery && !isExecuting).DistinctUntilChanged());
            SearchCommand.ObserveOn(RxApp.MainThreadScheduler).Subscribe(searchResult => 
			{
                // A null result keeps the previous list on screen instead of clearing it.
                if (searchResult != null)
                {
                    SearchResults.Reset(searchResult);
                }
			});
			// Search failures are handled without an alert, so a failed keystroke search does not
			// interrupt typing.
			SearchCommand.ThrownExceptions.Subscribe(async ex =>
			{
				await HandleException(ex, showAlert: false);
			});
            
            // Either place may be null here, since NextCommand is enabled when only one of them is
            // set. Results are cleared after navigation returns.
            Func<Task> Next = async () =>
            {
				var navParams = new Dictionary<string, object>()
				{
					{ "location", DropPinPlace },
                    { "currentlocation", CurrentPlace }
				};
                
				await Navigate(NextCommandTargetPage, navParams);

                SearchResults.Clear();

            };

			// Despite the variable names, the first stream tracks CurrentPlace and the second
			// tracks DropPinPlace.
			var nextCmdHasSelectedItem = this.WhenAny(vm => vm.CurrentPlace, x => x.GetValue() != null).DistinctUntilChanged();
			var nextCmdHasCurrentLocation = this.WhenAny(vm => vm.DropPinPlace, x => x.GetValue() != null).DistinctUntilChanged();

			// Enabled when at least one place is set and the command is idle; for example
			// CurrentPlace null, DropPinPlace set and not executing gives (false | true) && true,
			// so it is enabled.
			NextCommand = ReactiveCommand.CreateFromTask(Next, nextCmdHasSelectedItem.CombineLatest(nextCmdHasCurrentLocation, this.WhenAnyObservable(x => x.NextCommand.IsExecuting).DistinctUntilChanged(), (hasSelectedItem, hasCurrentLocation, isExecuting) => (hasSelectedItem | hasCurrentLocation) && !isExecuting).DistinctUntilChanged());

			NextCommand.ThrownExceptions.Subscribe(async ex =>
			{
                await HandleException(ex, showAlert: true);
			});
            // Denied permission sends the user to the app settings; any other status, such as
            // Granted with geolocation switched off, opens the location settings.
            GoToSettingsCommand = ReactiveCommand.Create(() =>
            {
                if (_status == PermissionStatus.Denied)
                {
                    _phoneService.OpenSettings();
                    return;
                }
                _phoneService.OpenLocationSetting();
            });
            // This is the only subscription here tied to SubscriptionDisposables.
            GoToSettingsCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, showAlert: true);
            }).DisposeWith(SubscriptionDisposables);
            

            MenuCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				if (string.IsNullOrEmpty(MenuCommandTargetPage))
					return;

				await Navigate(this.MenuCommandTargetPage);
			});

			// Runs a non-silent lookup, so the first load can show the location dialog.
			InitCommand = ReactiveCommand.CreateFromTask(async () =>
			{
                await GetCurrentPositionAndAddress(silent:false);
            });

			_isExecuting = InitCommand.IsExecuting.StartWith(false).SubscribeOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.IsExecuting);

			// GetCurrentPositionAndAddress swallows its own exceptions, so InitCommand completes
			// and Initialized becomes true even when no location was found.
			InitCommand.Subscribe(_ =>
			{
				Initialized = true;
			});

			InitCommand.ThrownExceptions.Subscribe(async ex =>
			{
                await HandleException(ex, showAlert: false);
			});

            LoadCurrentLocationCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GetCurrentPositionAndAddress(silent: false);
            });

            // Replaces the earlier helper so the busy flag covers both the initial load and a
            // manual reload.
            _isExecuting = LoadCurrentLocationCommand.IsExecuting.CombineLatest(InitCommand.IsExecuting, (loading, initializing) => loading || initializing).StartWith(false).SubscribeOn(RxApp.MainThreadScheduler).ToProperty(this, x => x.IsExecuting);

            LoadCurrentLocationCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, showAlert: true);
            });

            GetAddressCommand = ReactiveCommand.CreateFromTask<Coordinate, GooglePlaceDetails>(async coordinate =>
			{
				return await _apiService.PlaceReverseGeo(coordinate.Latitude, coordinate.Longitude).ConfigureAwait(false);
			});

            GetAddressCommand.Subscribe(address =>
			{
				if (address == null)
					return;

				// The result is wrapped in a new GooglePlaceDetails before being assigned.
				DropPinPlace = new GooglePlaceDetails(address);
			});

			GetAddressCommand.ThrownExceptions.Subscribe(async ex =>
			{
                await HandleException(ex, showAlert: false);
			});

            GetCurrentAddressCommand = ReactiveCommand.CreateFromTask<Coordinate, GooglePlaceDetails>(async coordinate =>
            {
                return await _apiService.PlaceReverseGeo(coordinate.Latitude, coordinate.Longitude).ConfigureAwait(false);
            });

            GetCurrentAddressCommand.Subscribe(address =>
            {
                if (address == null)
                    return;

                CurrentPlace = new GooglePlaceDetails(address);
                // The pin starts on the same instance as the current location, so both nav
                // parameters match until the user searches or drops a pin.
                DropPinPlace = CurrentPlace;
            });

            GetCurrentAddressCommand.ThrownExceptions.Subscribe(async ex =>
            {
                await HandleException(ex, showAlert: true);
            });

            //Setup Reactive Search
            this.WhenAnyValue(x => x.SearchQuery)
           .Throttle(TimeSpan.FromSeconds(0.4), TaskPoolScheduler.Default)
           .Do(x =>
           {
           })
           .ObserveOn(RxApp.MainThreadScheduler)
           .InvokeCommand(SearchCommand);

			//Subscribe to search results selections
			this.WhenAnyValue(x => x.SelectedItem)
							.Where(x => x != null)
							.Subscribe(async (x) =>
							{
								// Failures are swallowed, so a failed place lookup leaves
								// DropPinPlace unchanged and the result list still shown.
								try{
									_tracker.TrackEvent("Tap Place");
									// The tapped prediction's Id is resolved to full place details
									// before the list is cleared.
									DropPinPlace = await _apiService.Place(x.Id);
			                 		SearchResults.Clear();
								}
								catch{

								}
								
							});

	        //Subscribe to Drop Pin events
			this.WhenAnyValue(x => x.DroppedLocation)
							.Where(x => x != null)
							.ObserveOn(RxApp.MainThreadScheduler)
							.InvokeCommand(GetAddressCommand);

        }

        /// <summary>
        /// Reverse-geocodes only when permission is granted and a position exists; every exception
        /// is caught, so InitCommand and LoadCurrentLocationCommand never see errors from this
        /// path.
        /// </summary>
        public async Task GetCurrentPositionAndAddress(bool silent)
        {
            try
            {
                var (status, Currentlocation) = await GetPosition(silent);
                // CurrentPosition can come from an earlier call, so a granted status with
                // geolocation now off still passes this check if a position was fetched before.
                if (status == PermissionStatus.Granted && Currentlocation != null){
                    await GetCurrentAddressCommand.Execute(new Coordinate(){
                    Latitude = Currentlocation.Latitude, 
                    Longitude = Currentlocation.Longitude
                });
                    
                }
            }
            catch { 
            }
        }

        /// <summary>
        /// Returns the refreshed permission status together with the latest known position; silent
        /// suppresses the dialog but not the fetch.
        /// </summary>
        public async Task<(PermissionStatus, Position)> GetPosition(bool silent)
        {
            try
            {
                _status = await PermissionHelper.CheckLocationPermissions();
                // Prompts only in non-silent mode, when permission is Denied or the device's
                // geolocation is off; Unknown with geolocation on skips the prompt.
                if (!silent && (_status == PermissionStatus.Denied || !_geolocator.IsGeolocationEnabled))
                {
                    IsShowLocationRequired = true;
                    var shouldSetting = await _userDialogs.ConfirmAsync(Strings.location_disabed_tap_settings, Strings.location_disabed, Strings.Go_to_settings, Strings.cancel);
                    if (shouldSetting)
                    {
                        // Fired without awaiting, so GetPosition continues while the settings
                        // screen opens.
                        GoToSettingsCommand.Execute().Subscribe();
                    } else {
						IsShowLocationRequired = true;
                    }
                }
                // The fetch runs only when permission is Granted and geolocation is on; any other
                // status leaves CanShowLocation and CurrentPosition unchanged.
                if (_status == PermissionStatus.Granted && _geolocator.IsGeolocationEnabled)
                {
                    CanShowLocation = true;
                    IsShowLocationRequired = false;
                    // Waits at most 20 seconds, with no cancellation token and without heading
                    // data.
                    var location = await _geolocator.GetPositionAsync(TimeSpan.FromSeconds(20), null, false);
                    CurrentPosition = location;
                }
                
                
            }
            catch(GeolocationException){ 
            }
            catch(Exception){ 
            }
            // After a caught exception this returns whatever _status and CurrentPosition held,
            // which may be the values from an earlier call.
            return (_status, CurrentPosition);
        }

    }
}
