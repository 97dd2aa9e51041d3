/*
 * Code-behind for an SOS page that binds its view model's loading, visibility and search state to
 * XAML controls. It sets the address label and call button text from the current place and any
 * custom emergency number. It also runs the view model's init command whenever a view model is
 * assigned. Position and address are fetched again when the app resumes and when the network comes
 * back while the page is shown. The connectivity handler is attached on appearing and detached on
 * disappearing, so those two overrides must stay paired.
 */
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Resources;
using Alrerel.UI.Pages;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Sos
{
    public partial class SosPage : BasePage<SosViewModel>, IAppResumed
    {
        public SosPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Because this is async void, callers of OnResumed cannot await the refresh.
        /// </summary>
        public async void OnResumed()
        {
            await ViewModel.GetPositionAndAddress();
        }

        protected override void SetupBindings(System.Reactive.Disposables.CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, vm => vm.Initialized, v => v.sosContainer.IsVisible).DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, vm => vm.IsShowCountryList, v => v.countryList.IsVisible).DisposeWith(compositeDisposable);

            this.OneWayBind(ViewModel, vm => vm.IsShowLocationRequired, v => v.locationRequiredView.IsVisible).DisposeWith(compositeDisposable);

            // Either value changing recomputes both texts, and ObserveOn moves the update to the
            // UI thread.
            this.WhenAnyValue(v => v.ViewModel.CurrentPlace, v2 => v2.ViewModel.CustomEmergencyNumber, (place, customNumber) => (place, customNumber))
                .Select(place => (place.place, place.customNumber))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(data =>
                {
                    // A custom number takes priority. With a custom number but no place, the label
                    // explains that location was not detected and the button still offers the
                    // custom emergency call.
                    if (!string.IsNullOrWhiteSpace(data.customNumber))
                    {
                        addressLabel.Text = (data.place == null) ? Strings.current_location_not_detected_custom_number : data.place.FormattedAddress;
                        callButton.Text = Strings.custom_emergency;
                    }
                    else
                    {
                        if (data.place != null)
                        {
                            addressLabel.Text = data.place.FormattedAddress;
                            callButton.Text = Strings.local_emergency;
                        }
                        else if (data.place == null)
                        {
                            // With neither a custom number nor a place, the button offers the
                            // country list instead of a call.
                            addressLabel.Text = Strings.current_location_not_detected_country;
                            callButton.Text = Strings.view_list_of_country;
                        }
                    }
                }).DisposeWith(compositeDisposable);

            // SelectMany subscribes to the observable returned by Execute, which is what actually
            // runs the command.
            this.WhenAnyValue(v => v.ViewModel)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(v => v.InitCommand.Execute())
                .Subscribe().DisposeWith(compositeDisposable);

            this.Bind(ViewModel, vm => vm.SearchQuery, x => x.searchEntry.Text).DisposeWith(compositeDisposable);
        }

        private void CountryListHeaderTapped(object sender, EventArgs e)
        {
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing on disappearing keeps a hidden page from
            // refetching and avoids adding the handler twice.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
        }

        private async void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only a change to connected triggers a refresh; losing the connection does nothing.
            if (CrossConnectivity.Current.IsConnected)
            {
                await ViewModel.GetPositionAndAddress();
            }
        }
    }
}
