/*
 * Holds objects in memory under string keys, replacing the value when a key repeats; country
 * emergency entries are filtered and sorted before being stored.
 */
using System.Collections.Generic;
using System.Linq;
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Services
{
    public class CacheService : ICacheService
    {
        public static string CountryEmergencies = "CountryEmergencies";
        public static string Countries = "Countries";
        private readonly Dictionary<string, object> _cache;

        public CacheService()
        {
            _cache = new Dictionary<string, object>();
        }

        public T Get<T>(string key)
        {
            // A missing key yields default(T), while a stored value of another type throws
            // InvalidCastException.
            if (_cache.ContainsKey(key)) return (T) _cache[key];

            return default(T);
        }

        public void Set(string key, object value)
        {
            if (_cache.ContainsKey(key))
                _cache[key] = value;
            else
                _cache.Add(key, value);
        }

        public void SetCountryEmergencies(IEnumerable<CountryEmergency> items)
        {
            var sortedItems = items.Where(i => !string.IsNullOrWhiteSpace(i.Name)).OrderBy(i => i.Name);
            // Stores the deferred query, not a list: filtering out blank names and sorting rerun
            // on each enumeration, and a reader must ask for IEnumerable<CountryEmergency> because
            // a List cast would throw.
            Set(CountryEmergencies, sortedItems);
        }
    }
}
