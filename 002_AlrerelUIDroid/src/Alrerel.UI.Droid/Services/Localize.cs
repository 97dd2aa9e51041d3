/*
 * Gives the country of the default Java locale, for example "US" for en_US.
 */
using Alrerel.Interfaces;
using Java.Util;

namespace Alrerel.Droid.Services
{
    public class Localize : ILocalize
    {
        public string GetCountryCode()
        {
            return Locale.Default.Country;
        }
    }
}
