/*
 * Holds accounts in a settable property so tests can supply or read them.
 */
using System.Collections.Generic;
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Tests
{
    public class TestAccountStore : IAccountStore
    {
        public IEnumerable<AuthModel> Accounts { get; set; }
    }
}
