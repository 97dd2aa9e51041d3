/*
 * Runs a checkout screen. It binds a checkout button to the view model's command, runs the
 * location-loading command, and shows the chosen place on a map. The map is placed into its
 * container when the page appears. Each non-null Place replaces the map's pin and re-centres the
 * map on it.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.Resources;
using Alrerel.UI.Controls;
using Alrerel.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Alrerel.UI.Pages
{
	public partial class CheckoutPage : BasePage<CheckoutViewModel>
	{
		private bool mapInitialized = false;
        CustomMap mapView = new CustomMap();

        public CheckoutPage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // On Android the page waits 650 ms before attaching the map.
            if (Device.RuntimePlatform == Device.Android) await Task.Delay(650);

            await Task.Run(() =>
            {
                if (!mapInitialized)
                {
                    // Task.Run executes on a background thread, so setting the container's content
                    // is marshalled back to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        mapContainer.Content = mapView;
                    });
                }
            });
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.BindCommand(ViewModel,
                x => x.Checkout,
                x => x.checkoutButton)
                .DisposeWith(compositeDisposable);

            // SelectMany executes each command value as it arrives, and the subscription lives
            // until compositeDisposable is disposed.
            this.WhenAnyValue(x => x.ViewModel.LoadCurrentLocation)
                .SelectMany(x => x.Execute())
                .Subscribe()
                .DisposeWith(compositeDisposable);

            this.WhenAnyValue(x => x.ViewModel.Place)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    // The address is the first address line, a space, the city, a comma and the
                    // state.
                    string address = x.AddressLine1 + " " + x.City + ", " + x.State;
                    choseAnddress.Text = address;
                    var position = new Position(x.Lat, x.Lng);
                    var pin = new Pin
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = Strings.checkin_location,
                        Address = address
                    };

                    chosenAddressContentView.IsVisible = true;
                    // Clearing the pins first leaves only the latest place marked, and the view is
                    // then centred on it with a one-mile radius.
                    mapView.Pins.Clear();
                    mapView.Pins.Add(pin);
                    mapView.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1)));
                })
                .DisposeWith(compositeDisposable);
        }
	}
}
