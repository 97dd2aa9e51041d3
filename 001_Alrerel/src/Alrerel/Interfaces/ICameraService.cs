/*
 * Checks camera support and permission and takes photos.
 */
using System.Threading.Tasks;

namespace Alrerel.Interfaces
{
    public interface ICameraService
    {
        bool IsTakePhotoSupported();

        Task<bool> IsPermissionEnabled();

        Task<bool> RequestPermission();

        Task<string> TakePhoto();
    }
}
