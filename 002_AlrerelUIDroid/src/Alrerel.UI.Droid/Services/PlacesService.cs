/*
 * Joins the address into one line and asks the server for predictions. It then fetches the details
 * of the first prediction only, so the result holds at most one coordinate and is empty at any
 * missing step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Droid.Services
{
    // Geocodes an address through the places search of the app's server: the first match's location.
    public class PlacesService : IPlacesService
    {
        /// <summary>
        /// A factory that is called at each request, so each request uses whatever service it
        /// returns at that moment.
        /// </summary>
        private readonly Func<IApiService> _apiService;

        public PlacesService(Func<IApiService> apiService)
        {
            _apiService = apiService;
        }

        public async Task<IList<Coordinate>> GetCoordinateForAddress(CheckinAddress address)
        {
            // Blank parts are dropped: Address1 "1 Main St", City null, State "CA" and Zip "90210"
            // give "1 Main St, CA 90210". A null address gives "", and so an empty list.
            var text = string.Join(", ", new[] { address?.Address1, address?.City, $"{address?.State} {address?.Zip}".Trim() }
                .Where(part => !string.IsNullOrWhiteSpace(part)));
            var coordinates = new List<Coordinate>();
            if (text.Length == 0)
                return coordinates;
            var predictions = await _apiService().AutoCompleteLocations(text);
            var first = predictions?.FirstOrDefault();
            if (first == null)
                return coordinates;
            var place = await _apiService().Place(first.Id);
            if (place?.Location != null)
                coordinates.Add(place.Location);
            return coordinates;
        }
    }
}
