/*
 * Carries an HTTP response's status code, headers, cookies, typed body and an ApiException as
 * independent settable properties.
 */
using System.Collections.Generic;
using System.Net;

namespace Alrerel.Services
{
    public class HttpResponse<T>
    {
        public HttpStatusCode StatusCode { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public Dictionary<string, string> Cookies { get; set; }

        /// <summary>
        /// Body is of type T.
        /// </summary>
        public T Body { get; set; }

        public ApiException Exception { get; set; }
    }
}
