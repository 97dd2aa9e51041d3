/*
 * Serializes any object to JSON with Newtonsoft.Json, returning an empty string for null and
 * passing serialization exceptions on to the caller.
 */
using Newtonsoft.Json;

namespace Alrerel.Helpers
{
    public static class Extensions
    {
        public static string ToSerialize(this object value)
        {
            string objToSerialize = string.Empty;

            if (value == null)
            {
                return objToSerialize;
            }

            try
            {
                objToSerialize = JsonConvert.SerializeObject(value);
            }
            catch
            {
                throw;
            }

            return objToSerialize;
        }
    }
}
