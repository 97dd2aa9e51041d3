/*
 * Wraps an API call outcome: a success flag and error text that travel in JSON, plus Unauthorized
 * and an ApiException that are client-only because of JsonIgnore; the generic form adds a typed
 * Result.
 */
using Alrerel.Services;
using Newtonsoft.Json;

namespace Alrerel.Models
{
    public class GenericResponse
    {
        public bool Succeeded { get; set; }
        public string Error { get; set; }

        [JsonIgnore]
        public bool Unauthorized { get; set; }

        [JsonIgnore]
        public ApiException Exception { get; set; }
    }

    public class GenericResponse<T> : GenericResponse
    {
        public GenericResponse()
        {
        }

        public GenericResponse(T result)
        {
            Result = result;
        }

        public T Result { get; set; }
    }
}
