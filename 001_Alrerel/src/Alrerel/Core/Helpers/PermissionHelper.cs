/*
 * Checks location permission and asks for it only when it is not already granted.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Alrerel.Core.Helpers
{
    public static class PermissionHelper
    {
        public static async Task<PermissionStatus> CheckLocationPermissions()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            if (status != PermissionStatus.Granted)
                status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
            // The returned status comes from the request when one was made, so callers see the
            // user's answer.
            return status;
        }
    }
}
