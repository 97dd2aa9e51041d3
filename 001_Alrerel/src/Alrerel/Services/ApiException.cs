/*
 * Exception for a failed HTTP call, carrying the status code, the response body and whether the
 * request carried an X-INITIATOR header. Create reads the body asynchronously and builds a message
 * such as "POST {uri} answered 404 Not Found".
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Alrerel.Services
{
    public class ApiException : Exception
    {
        public ApiException(string message, HttpStatusCode statusCode, string content, bool initiator)
            : base(message)
        {
            StatusCode = statusCode;
            Content = content;
            Initiator = initiator;
        }

        public HttpStatusCode StatusCode { get; }

        public string Content { get; }

        public bool Initiator { get; }

        public static async Task<ApiException> Create(Uri uri, HttpMethod method, HttpResponseMessage response, Dictionary<string, string> headers)
        {
            // A missing content object leaves Content null rather than empty;
            // ConfigureAwait(false) lets the read finish off the caller's context.
            var content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Only the presence of the key matters, not its value; null headers give false, and a
            // dictionary built with the default comparer matches the name case-sensitively.
            var initiator = headers != null && headers.ContainsKey("X-INITIATOR");
            return new ApiException($"{method} {uri} answered {(int)response.StatusCode} {response.ReasonPhrase}", response.StatusCode, content, initiator);
        }
    }
}
