/*
 * Renews the access token, watches when it expires and logs out.
 */
using System.Threading.Tasks;

namespace Alrerel.Interfaces
{
    public interface ITokenHandler
    {
        Task RenewToken();

        void StartWatching();

        void StopWatching();

        Task Logout();
    }
}
