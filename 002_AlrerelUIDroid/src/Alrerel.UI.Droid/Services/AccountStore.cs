/*
 * Stores the whole account list as one JSON string under one settings key, and deserialises it
 * again on every read, so each get gives a new list.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.Settings;
using Alrerel.Interfaces;
using Alrerel.Models;
using Newtonsoft.Json;

namespace Alrerel.Droid.Services
{
    // Keeps the signed-in accounts in the app's preferences as JSON.
    public class AccountStore : IAccountStore
    {
        private const string AccountsKey = "Accounts";
        private readonly ISettings _settings;

        public AccountStore(ISettings settings)
        {
            _settings = settings;
        }

        public IEnumerable<AuthModel> Accounts
        {
            get
            {
                var json = _settings.Get<string>(AccountsKey);
                // A missing key or an empty string reads as null, not as an empty list.
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<AuthModel>>(json);
            }
            set
            {
                // Null removes the key. An empty sequence is stored as "[]" and reads back as an
                // empty list.
                if (value == null)
                    _settings.Remove(AccountsKey);
                else
                    _settings.Set(AccountsKey, JsonConvert.SerializeObject(value.ToList()));
            }
        }
    }
}
