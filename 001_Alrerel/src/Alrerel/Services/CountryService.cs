/*
 * Supplies country codes and per-country emergency entries, each kept in a cache after the first
 * load. Country codes are loaded from an embedded JSON resource; emergency entries come from JSON
 * stored in user settings when that yields entries, else from a second embedded resource.
 * GetJsonResource deserializes an embedded resource from the assembly that holds Strings through
 * one shared serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.Country;
using Xamarin.Forms.Internals;

namespace Alrerel.Services
{
    public class CountryService : ICountryService
    {
        private readonly IUserSettings _userSettings;
        private readonly ICacheService _cacheService;

        public CountryService(IUserSettings userSettings, ICacheService cacheService)
        {
            _userSettings = userSettings;
            _cacheService = cacheService;
        }

        public List<CountryCode> GetCountries()
        {
            var countries = _cacheService.Get<List<CountryCode>>(CacheService.Countries);
            // A cached list, even an empty one, is returned as is; only a null from the cache
            // triggers loading.
            if (countries != null) return countries;

            var countryCodes = "Alrerel.Resources.countryCodes.json";
            // A missing resource makes GetJsonResource throw, and nothing here catches it, so
            // nothing is cached.
            countries = GetJsonResource<List<CountryCode>>(countryCodes);
            
            _cacheService.Set(CacheService.Countries, countries);
            return countries;
        }

        public CountryCode GetCountry(string countryCode)
        {
            // Matching ignores case, so "us" finds a code stored as "US"; null is returned when no
            // entry matches.
            return GetCountries().FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<CountryEmergency> GetCountryEmergencyList()
        {
            var emergencyList = _cacheService.Get<IEnumerable<CountryEmergency>>(CacheService.CountryEmergencies);
            // Unlike GetCountries, an empty cached sequence counts as a miss and leads to
            // reloading.
            if (emergencyList != null && emergencyList.Any()) return emergencyList;

            try
            {
                var strEmergencyList = _userSettings.EmergencyListByCountries;

                if (!string.IsNullOrEmpty(strEmergencyList))
                {
                    emergencyList = JsonConvert.DeserializeObject<IEnumerable<CountryEmergency>>(strEmergencyList);
                }

                // Falls back when settings held nothing or deserialized to null or to an empty
                // sequence.
                if (emergencyList == null || emergencyList != null && !emergencyList.Any())
                {
                    var countryEmergencies = "Alrerel.Resources.countryEmergencies.json";
                    emergencyList = GetJsonResource<IEnumerable<CountryEmergency>>(countryEmergencies);
                    // DisplayName is filled from Name only for entries loaded from the resource;
                    // entries from settings keep their own.
                    emergencyList.ForEach(i => i.DisplayName = i.Name);
                }

                _cacheService.SetCountryEmergencies(emergencyList);
                return emergencyList;
            }
            catch (Exception)
            {
                // Any failure, such as malformed settings JSON or a missing resource, yields an
                // empty sequence and leaves the cache unchanged.
                return Enumerable.Empty<CountryEmergency>();
            }
        }

        private T GetJsonResource<T>(string resourceName)
        {
            // GetManifestResourceStream returns null for an unknown name, which makes the
            // StreamReader constructor throw; the using blocks then dispose the JSON reader,
            // stream reader and stream in reverse order.
            var stream = typeof(Strings).Assembly.GetManifestResourceStream(resourceName);
            T result;
            using (stream)
            {
                using (var sr = new StreamReader(stream))
                {
                    using (var reader = new JsonTextReader(sr))
                    {
                        result = _serializer.Deserialize<T>(reader);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Created once and shared by every call and every instance.
        /// </summary>
        private static JsonSerializer _serializer { get; } = new JsonSerializer();
    }
}
