/*
 * View model that loads the country list once from the country service at construction and exposes
 * the chosen country as a property that raises change notifications. Any dependency not passed in
 * is resolved from the Splat locator.
 */
using Splat;
using System.Collections.Generic;
using Newtonsoft.Json;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.ViewModels;
using ReactiveUI;

namespace Alrerel.Country
{
    public class CountryViewModel : BaseViewModel
    {
        private ICountryService _countryService;

        private CountryCode _SelectedCountry;

        public CountryViewModel(ITracker tracker = null,
            INavigationService navigationService = null,
            ICountryService countryService = null)
            : base(tracker ?? Splat.Locator.Current.GetService<ITracker>(),
                navigationService ?? Splat.Locator.Current.GetService<INavigationService>())
        {
            _countryService = countryService ?? Splat.Locator.Current.GetService<ICountryService>();

            // The list is fetched only here; later changes in the service are not reflected unless
            // Countries is reassigned.
            Countries = _countryService.GetCountries();
        }

        private static JsonSerializer _serializer { get; } = new JsonSerializer();

        public List<CountryCode> Countries { get; set; }

        public CountryCode SelectedCountry
        {
            get => _SelectedCountry;
            set => this.RaiseAndSetIfChanged(ref _SelectedCountry, value);
        }
    }
}
