/*
 * Asks for location permission and reports whether it was granted.
 */
using System.Threading.Tasks;

namespace Alrerel.Interfaces
{
    public interface ILocationService
    {
        Task<bool> RequestLocationPermissionsAsync();
    }
}
