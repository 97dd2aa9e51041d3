/*
 * Stores values under string keys and keeps the country emergency list.
 */
using System.Collections.Generic;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface ICacheService
    {
        T Get<T>(string key);

        void Set(string key, object value);

        void SetCountryEmergencies(IEnumerable<CountryEmergency> items);
    }
}
