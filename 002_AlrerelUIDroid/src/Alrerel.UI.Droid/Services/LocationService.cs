/*
 * Asks for the location permission only when it is not already granted, and returns whether it is
 * granted in the end.
 */
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Plugin.Permissions.Abstractions;

namespace Alrerel.Droid.Services
{
    public class LocationService : ILocationService
    {
        private readonly IPermissions _permissions;

        public LocationService(IPermissions permissions)
        {
            _permissions = permissions;
        }

        public async Task<bool> RequestLocationPermissionsAsync()
        {
            if (await _permissions.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted)
                return true;
            var results = await _permissions.RequestPermissionsAsync(Permission.Location);
            // False when the result lacks Location or holds any status other than Granted.
            return results.TryGetValue(Permission.Location, out var status) && status == PermissionStatus.Granted;
        }
    }
}
