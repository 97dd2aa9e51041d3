/*
 * Declares calls to the incident service: sending lookouts and adding their images, listing and
 * reading lookouts, fetching emergency data with its version, and sending an SOS location. Lookout
 * listing pages through results with a long offset, and the SOS coordinates may be null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface IIncidentApiService
    {
        Task<GenericResponse<Lookout>> SendLookoutAsync(LookoutCreatingRequest lookout);

        /// <summary>
        /// Returns nothing to await, so callers cannot see when the images finish sending or
        /// whether they failed.
        /// </summary>
        void AddLookoutImage(string id, List<string> imageFiles);

        Task<PagedList<Lookout>> SearchLookoutsAsync(string userId, int? max = 100, long? start = 0);

        Task<Lookout> GetLookoutsAsync(string id);

        Task<string> GetEmergencyLatestVersion();

        Task<IEnumerable<CountryEmergency>> GetEmergencyList();

        Task<string> GetEmergencyNumber();

        Task SendSosLocation(double? latitude, double? longitude);
    }
}
