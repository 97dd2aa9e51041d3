/*
 * Looks up country codes and the country emergency list.
 */
using System.Collections.Generic;
using Alrerel.Country;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface ICountryService
    {
        List<CountryCode> GetCountries();

        CountryCode GetCountry(string countryCode);

        IEnumerable<CountryEmergency> GetCountryEmergencyList();
    }
}
