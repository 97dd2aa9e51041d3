/*
 * Shows a map screen for choosing a check-in place: the user can search by address, use the
 * current location, or long-press the map to drop a point. A view model holds the search, place
 * and position state. SetupBindings ties the controls to that state and redraws the map and its
 * single pin whenever a place changes. The map view is built in the constructor and attached when
 * the page appears, after a short pause on Android. A connectivity listener is added on appearing
 * and removed on disappearing, and it refreshes the position when the connection returns.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.UI.Controls;
using Alrerel.ViewModels;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;

namespace Alrerel.UI.Pages
{
    public partial class CheckinMapPage : BasePage<CheckinMapViewModel>, IAppResumed
    {
        /// <summary>
        /// Built once in the constructor and reused; SetupBindings subscriptions reference it
        /// directly, even before it is placed into mapContainer.
        /// </summary>
        CustomMap mapView;

        bool mapInitialized;

        /// <summary>
        /// Derived pages can override these to change the menu icon, the title, and whether the
        /// location-required banner is bound; InitPage applies the first two on every appearance.
        /// </summary>
        protected virtual string MenuButtonIcon => null;

        protected virtual string PageTitle => Strings.check_in;

        protected virtual bool RequiredLocationPermisson => true;

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        public CheckinMapPage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(false);

            // MapSpan takes degrees, so the first view covers 40 degrees of latitude and longitude
            // around this centre until a place or position moves it.
            mapView = new CustomMap(new MapSpan(new Position(39.8283, -98.5795), 40, 40));

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            InitPage();
            // Added on each appearance and removed in OnDisappearing, so the handler is attached
            // at most once while the page is visible.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(650);
            }

            // The check runs on a background task, but the Content assignment is sent back to the
            // main thread because views must be changed there.
            await Task.Run(() =>
            {
                if (!mapInitialized)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            mapContainer.Content = mapView;
                        });
                }
            });
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text).DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.SelectedItem, x => x.searchList.SelectedItem).DisposeWith(compositeDisposable);

            if (RequiredLocationPermisson)
            {
                this.Bind(ViewModel, vm => vm.IsShowLocationRequired, x => x.locationRequiredView.IsVisible).DisposeWith(compositeDisposable);
            }

            this.OneWayBind(ViewModel, vm => vm.SearchResults, x => x.searchList.ItemsSource).DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, vm => vm.CanShowLocation, x => x.mapView.IsShowingUser).DisposeWith(compositeDisposable);

            this.BindCommand(ViewModel, x => x.NextCommand, x => x.buttonContentView).DisposeWith(compositeDisposable);

            this.BindCommand(ViewModel, x => x.LoadCurrentLocationCommand, x => x.locationButtonTap).DisposeWith(compositeDisposable);

            // Recentres on the current place only while showing the location is allowed; every
            // recentre in this method uses a half-mile radius.
            this.WhenAnyValue(x => x.ViewModel.CanShowLocation, y => y.ViewModel.CurrentPlace).Where(x => x.Item1 && x.Item2 != null)
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                x =>
                {
                    var position = new Position(x.Item2.Location.Latitude, x.Item2.Location.Longitude);

                    this.mapView.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.5)));
                }).DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.IsExecuting).Subscribe(isExecuting =>
            {
                currentLocationLoading.IsRunning = isExecuting;

                locationImage.IsVisible = !isExecuting;

            }).DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.SearchQuery).Subscribe(searchQuery =>
            {
                chosenAddressContentView.IsVisible = false;
            }).DisposeWith(compositeDisposable);

            // The list is shown and tappable only when the query is non-empty and has at least one
            // result. For example, the query "ma" with 0 results hides the list and lets touches
            // pass through to the map.
            this.WhenAnyValue(x => x.ViewModel.SearchQuery, y => y.ViewModel.SearchResults.Count)
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe(tuple =>
                {
                    if (!string.IsNullOrEmpty(tuple.Item1) && tuple.Item2 > 0)
                    {
                        searchList.IsVisible = true;
                        searchList.InputTransparent = false;
                    }
                    else
                    {
                        searchList.IsVisible = false;
                        searchList.InputTransparent = true;
                    }
                }).DisposeWith(compositeDisposable);

            // A new centre hides the list and the chosen-address panel, then moves to
            // CurrentPosition rather than to the Center value itself.
            this.WhenAnyValue(x => x.ViewModel.Center).Where(x => x != null).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                searchList.InputTransparent = true;
                chosenAddressContentView.IsVisible = false;

                if (ViewModel != null && ViewModel.CurrentPosition != null)
                {
                    var position = new Position(ViewModel.CurrentPosition.Latitude, ViewModel.CurrentPosition.Longitude);

                    this.mapView.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.5)));
                }

            }).DisposeWith(compositeDisposable);

            // A dropped-pin place and the current place take the same path here. The address is
            // shown, the search is cleared and hidden, and the map keeps exactly one pin because
            // existing pins are cleared before the new one is added.
            Observable.Merge(this.WhenAnyValue(x => x.ViewModel.DropPinPlace).Where(x => x != null),
                this.WhenAnyValue(x => x.ViewModel.CurrentPlace).Where(x => x != null))
                .ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
                {
                    choseAnddress.Text = x.FormattedAddress;

                    buttonContentView.IsVisible = true;

                    var position = new Position(x.Location.Latitude, x.Location.Longitude);
                    var pin = new Pin
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = Strings.checkin_location,
                        Address = x.FormattedAddress
                    };

                    searchEntry.Text = "";
                    searchEntry.Unfocus();

                    chosenAddressContentView.IsVisible = true;

                    searchList.IsVisible = false;
                    searchList.InputTransparent = true;

                    mapView.Pins.Clear();

                    mapView.Pins.Add(pin);

                    this.mapView.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.5)));

                }).DisposeWith(compositeDisposable);

            // Runs InitCommand once a view model is assigned that is not yet initialized;
            // SelectMany subscribes to the command's observable, which starts the execution.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null && !x.Initialized).SelectMany(
                x => x.InitCommand.Execute()).Subscribe().DisposeWith(compositeDisposable);

            var mapLongPress = Observable.FromEventPattern<EventHandler<Position>, Position>(ev => mapView.MapLongPress += ev,
                ev => mapView.MapLongPress -= ev);

            // Only stores the pressed coordinate; no pin is drawn here, because pins are added
            // solely by the DropPinPlace/CurrentPlace subscription above.
            mapLongPress.ObserveOn(RxApp.MainThreadScheduler).Subscribe(args =>
            {
                ViewModel.DroppedLocation = new Coordinate()
                {
                    Latitude = args.EventArgs.Latitude,
                    Longitude = args.EventArgs.Longitude
                };

            }).DisposeWith(compositeDisposable);
        }

        private void InitPage()
        {
            menuButton.IconImageSource = MenuButtonIcon;
            Title = PageTitle;
        }

        public void OnResumed()
        {
            // Skipped until the view model has initialized, so a resume before InitCommand
            // finishes does nothing.
            if (ViewModel.Initialized)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ViewModel.GetCurrentPositionAndAddress(false);
                });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
        }

        private async void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Acts only when the device is connected again; losing the connection triggers
            // nothing.
            if (CrossConnectivity.Current.IsConnected)
            {
                await ViewModel.GetCurrentPositionAndAddress(false);
            }
        }
    }
}
