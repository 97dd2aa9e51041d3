/*
 * Resolves a check-in address to one or more coordinates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface IPlacesService
    {
        Task<IList<Coordinate>> GetCoordinateForAddress(CheckinAddress address);
    }
}
