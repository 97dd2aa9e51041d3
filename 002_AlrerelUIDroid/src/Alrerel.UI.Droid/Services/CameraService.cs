/*
 * Wraps the Media and Permissions plugins for taking photos. Callers check support, check or
 * request the camera and storage permissions together, and then take a photo. The plugin saves it
 * in an Alrerel folder at compression quality 80, and its path is returned.
 */
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Alrerel.Droid.Services
{
    // Photos come from the phone's camera; taking them needs the camera and storage permissions.
    public class CameraService : ICameraService
    {
        private static readonly Permission[] _needed = { Permission.Camera, Permission.Storage };
        private readonly IMedia _media;
        private readonly IPermissions _permissions;

        public CameraService(IMedia media, IPermissions permissions)
        {
            _media = media;
            _permissions = permissions;
        }

        public bool IsTakePhotoSupported()
        {
            return _media.IsCameraAvailable && _media.IsTakePhotoSupported;
        }

        public async Task<bool> IsPermissionEnabled()
        {
            // Checks one permission at a time and stops at the first that is not Granted; any
            // other status counts as not enabled.
            foreach (var permission in _needed)
            {
                if (await _permissions.CheckPermissionStatusAsync(permission) != PermissionStatus.Granted)
                    return false;
            }
            return true;
        }

        public async Task<bool> RequestPermission()
        {
            var results = await _permissions.RequestPermissionsAsync(_needed);
            // True only if every returned status is Granted (an empty result would also give
            // true).
            return results.Values.All(status => status == PermissionStatus.Granted);
        }

        public async Task<string> TakePhoto()
        {
            var file = await _media.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Alrerel", CompressionQuality = 80 });
            // Null when the plugin returns no file.
            return file?.Path;
        }
    }
}
