/*
 * Registers the device for push notifications and checks push permission.
 */
using System.Threading.Tasks;

namespace Alrerel.Interfaces
{
    public interface IPushService
    {
        Task<bool> RegisterAsync(string environment);

        Task RegisterForPush();

        void RefreshPushToken();

        Task<bool> IsPushNotificaitonsPermissionEnabled();
    }
}
