/*
 * Calls the incident service for lookouts and SOS data. Each endpoint URL is built from BaseUrl,
 * which is resolved again on every call; creating a lookout and uploading its photos send the
 * initiator header, while the GET reads pass DefaultTimeout of 10000. Photo uploads are handed to
 * the sync manager instead of being sent here, and most reads return only the Result inside the
 * response body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Alrerel.Core.Interfaces;
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Services
{
    public class IncidentApiService : BaseApiService, IIncidentApiService
    {
        private readonly ISyncManager _syncManager;

        public IncidentApiService(string baseUrl, ISyncManager syncManager, Func<string> getToken, HttpClient httpClient, IUserSettings userSettings)
            : base(baseUrl, getToken, httpClient, userSettings, ServiceType.IncidentService)
        {
            this._syncManager = syncManager;
        }
        
        /// <summary>
        /// Unlike the other calls, this returns the whole response body, so the caller sees
        /// Succeeded as well as Result.
        /// </summary>
        public async Task<GenericResponse<Lookout>> SendLookoutAsync(LookoutCreatingRequest lookout)
        {
            var response = await HttpClient.Post<GenericResponse<Lookout>, LookoutCreatingRequest>($"{BaseUrl}/api/lookouts",
                lookout, GetHeaders(true), true);
            return response.Body;
        }

        public void AddLookoutImage(string id, List<string> imageFiles)
        {
            var headers = GetHeaders(true);
            var imageUploadUrl = $"{BaseUrl}/api/lookouts/photos/{id}";
            // Null or empty paths are dropped and each remaining path becomes a picture item, and
            // the upload URL names the lookout id.
            var files = imageFiles.Where(x => !string.IsNullOrEmpty(x))
                .Select(x => new SyncMediaItem { MediaType = MediaType.Picture, Path = x })
                .ToList();

            // Returns as soon as the work is handed to the sync manager, and no outcome comes back
            // to the caller.
            _syncManager.StartUpload(imageUploadUrl, files, headers, new Dictionary<string, object>());
        }

        /// <summary>
        /// A null max or start is passed on as null in the query rather than being replaced by the
        /// defaults.
        /// </summary>
        public async Task<PagedList<Lookout>> SearchLookoutsAsync(string userId, int? max = 100, long? start = 0)
        {
            var searchMessage = new LookoutQuery
            {
                SenderId = userId,
                Offset = start,
                MaximumNumber = max,
            };

            var response = await HttpClient.Post<GenericResponse<PagedList<Lookout>>, LookoutQuery>($"{BaseUrl}/api/lookouts/getMyLookouts",
                    searchMessage, GetHeaders(), true);
            return response.Body.Result;
        }

        public async Task<Lookout> GetLookoutsAsync(string id)
        {
            var response = await HttpClient.Get<GenericResponse<Lookout>>($"{BaseUrl}/api/lookouts/{id}",
                GetHeaders(), DefaultTimeout, false);
            // A failed lookup yields null instead of throwing.
            if (!response.Body.Succeeded)
                return null;
            
            var lookout = response.Body.Result;

            // Get any photos from server and construct the correct url path to
            // distinguish them from local photos so that they are displayed well
            if (lookout.Photos?.Any() == true)
            {
                for (var i = 0; i < lookout.Photos.Count; i++)
                {
                    // A server photo name such as abc becomes {BaseUrl}/api/lookouts/photos/abc,
                    // with {BaseUrl}/api/lookouts/photos/abc/thumbnail appended to
                    // ThumbnailPhotos; empty entries are left as they are and get no thumbnail, so
                    // the two lists need not line up by index.
                    if (!string.IsNullOrEmpty(lookout.Photos[i]))
                    {
                        lookout.Photos[i] =
                            $"{BaseUrl}/api/lookouts/photos/{lookout.Photos[i]}";
                        lookout.ThumbnailPhotos.Add($"{lookout.Photos[i]}/thumbnail");
                    }
                }
            }

            return new Lookout(lookout);
        }
        public async Task<string> GetEmergencyLatestVersion()
        {
            var response = await HttpClient.Get<GenericResponse<string>>($"{BaseUrl}/api/sos/emergencyNumbers/version",
                GetHeaders(), DefaultTimeout, false);
            return response.Body.Result;
        }

        public async Task<IEnumerable<CountryEmergency>> GetEmergencyList()
        {
            var response = await HttpClient.Get<GenericResponse<IEnumerable<CountryEmergency>>>($"{BaseUrl}/api/sos/emergencyNumbers",
                GetHeaders(), DefaultTimeout, false);
            return response.Body.Result;
        }

        /// <summary>
        /// Get the emergency number from server
        /// </summary>
        public async Task<string> GetEmergencyNumber()
        {
            var response = await HttpClient.Get<GenericResponse<string>>($"{BaseUrl}/api/sos/emergencyNumber",
                GetHeaders(), DefaultTimeout, false);
            return response.Body.Result;
        }
        
        public async Task SendSosLocation(double? latitude, double? longitude)
        {
            var body = new AddressRequest()
            {
                Latitude = latitude,
                Longitude = longitude                
            };

            // The response is not inspected, and the task completes once the POST call does.
            await HttpClient.Post<HttpResponseMessage, AddressRequest>($"{BaseUrl}/api/sos", body, GetHeaders(), false);
        }
        
    }
}
