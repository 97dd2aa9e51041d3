using System.Collections.Generic;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface IAccountStore
    {
        /// <summary>
        /// Gets or replaces the whole stored set of accounts at once.
        /// </summary>
        IEnumerable<AuthModel> Accounts { get; set; }
    }
}
