/*
 * Wraps HttpClient in typed helpers that build a request, send it, and turn the reply into an
 * HttpResponse holding the status, upper-cased response headers and a deserialized body. The verb
 * helpers funnel into SendAsJsonAsync, which serializes a request object as camel-case JSON and
 * copies the caller's headers onto the request. It then hands off to the overload that sends the
 * request and reads the reply; Multipart builds its own request and joins that same overload.
 * SendAsFormUrlEncodedAsync sends form fields on a separate path that throws on any failed status.
 * ReadJson is the shared reader for successful bodies, and GetHeadersWithBasicAuth builds a header
 * dictionary the other methods accept.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Alrerel.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Alrerel.Services
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Sends a GET with no body. When unauthorizedException is false, a 401 comes back as a
        /// response carrying Exception instead of being thrown, while every other failure status
        /// throws ApiException.
        /// </summary>
        public async static Task<HttpResponse<T>> Get<T>(this HttpClient _client, string path, Dictionary<string, string> headers, int timeoutMilliseconds, bool unauthorizedException = false)
        {
            return await SendAsJsonAsync<T, object>(_client, HttpMethod.Get, path, null, headers, unauthorizedException).ConfigureAwait(false);
        }

        /// <summary>
        /// Asking for string makes ReadJson return the body text unchanged. Since no
        /// unauthorizedException is passed, a 401 is returned rather than thrown.
        /// </summary>
        public async static Task<HttpResponse<string>> GetRaw(this HttpClient _client, string path, Dictionary<string, string> headers, int timeoutMilliseconds)
        {
            return await SendAsJsonAsync<string, object>(_client, HttpMethod.Get, path, null, headers).ConfigureAwait(false);
        }

        public async static Task<HttpResponse<TResponse>> Put<TResponse, TRequest>(this HttpClient _client, string path, TRequest value, Dictionary<string, string> headers = null)
        {
            return await SendAsJsonAsync<TResponse, TRequest>(_client, HttpMethod.Put, path, value, headers).ConfigureAwait(false);
        }

        public async static Task<HttpResponse<TResponse>> Post<TResponse, TRequest>(this HttpClient _client, string path, TRequest value, Dictionary<string, string> headers = null, bool unauthorizedException = false)
        {
            return await SendAsJsonAsync<TResponse, TRequest>(_client, HttpMethod.Post, path, value, headers, unauthorizedException).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the JSON helpers, the form path throws ApiException for every failed status, 401
        /// included.
        /// </summary>
        public async static Task<HttpResponse<TResponse>> FormPost<TResponse>(
            this HttpClient _client,
            string path,
            Dictionary<string, string> values,
            Dictionary<string, string> headers = null)
        {
            return await SendAsFormUrlEncodedAsync<TResponse>(_client, HttpMethod.Post, path, values, headers).ConfigureAwait(false);
        }

        public async static Task<HttpResponse<T>> Delete<T>(this HttpClient _client, string path, Dictionary<string, string> headers, int timeoutMilliseconds)
        {
            return await SendAsJsonAsync<T, object>(_client, HttpMethod.Delete, path, null, headers).ConfigureAwait(false);
        }

        /// <summary>
        /// Used only for reading replies. It does not carry _settings, so incoming JSON is read
        /// with the serializer's default settings.
        /// </summary>
        static JsonSerializer _serializer { get; } = new JsonSerializer();
        /// <summary>
        /// Applies only to outgoing JSON: a property UserName is written as "userName", null
        /// properties are written as null rather than dropped, and no indentation is added.
        /// </summary>
        static JsonSerializerSettings _settings { get; } = new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Include,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };


        public async static Task<HttpResponse<TResponse>> Multipart<TResponse>(this HttpClient _client, string path, System.IO.Stream stream, Dictionary<string, string> formData = null, Dictionary<string, string> headers = null)
        {
            // Uses a fixed boundary string, and the stream becomes one part named "file" with the
            // file name file.jpg, whatever the stream holds. The stream is read only when the
            // request is sent, so it must stay open and be positioned where the upload should
            // begin until then.
            MultipartFormDataContent content = new MultipartFormDataContent("----MyGreatBoundary")
            {
                { new StreamContent(stream), "file", "file.jpg" }
            };

            if (formData != null)
            {
                foreach (var item in formData)
                {
                    // Each extra field becomes its own text part, named by its key.
                    content.Add(new StringContent(item.Value), $"{item.Key}");
                }
            }


            var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = content
            };


            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // HttpRequestHeaders.Add rejects content headers such as Content-Type, so only
                    // request headers can be passed here.
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            // The headers dictionary isn't forwarded here, so a failure's ApiException is created
            // without it, and a 401 is returned rather than thrown.
            return await SendAsJsonAsync<TResponse>(_client, request).ConfigureAwait(false);
        }


        public async static Task<HttpResponse<TResponse>> SendAsFormUrlEncodedAsync<TResponse>(this HttpClient _client, HttpMethod method, string path, Dictionary<string, string> values, Dictionary<string, string> headers = null)
        {
            var request = new HttpRequestMessage(method, path);

            // With null values the request goes out with no body at all.
            if (values != null)
            {
                List<KeyValuePair<string, string>> vals = new List<KeyValuePair<string, string>>();
                foreach (string key in values.Keys)
                {
                    vals.Add(new KeyValuePair<string, string>(key, values[key]));
                }
                var formContent = new FormUrlEncodedContent(vals);
                request.Content = formContent;
            }

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            var response = await _client.SendAsync(request).ConfigureAwait(false);

            // There is no 401 special case here: any non-success status is thrown as ApiException,
            // built from the request, the response and the headers that were sent.
            if (!response.IsSuccessStatusCode)
            {
                var exception = await ApiException.Create(request.RequestUri, request.Method, response, headers);
                throw exception;
            }

            TResponse body = await ReadJson<TResponse>(response);
            // Keys are upper-cased and only each header's first value is kept; for example, ETag
            // is stored under ETAG. Only response.Headers is read, so content headers such as
            // Content-Type are not included.
            Dictionary<string, string> responseHeaders = response.Headers.ToDictionary(k => k.Key.ToUpper(), v => v.Value.FirstOrDefault());

            return new HttpResponse<TResponse>
            {
                StatusCode = response.StatusCode,
                Headers = responseHeaders,
                Body = body
            };
        }

        public async static Task<HttpResponse<TResponse>> SendAsJsonAsync<TResponse, TRequest>(this HttpClient _client, HttpMethod method, string path, TRequest value, Dictionary<string, string> headers = null, bool unauthorizedException = false)
        {
            var request = new HttpRequestMessage(method, path);

            // A null value sends no body. Value types are never null, so they are always
            // serialized.
            if (value != null)
            {
                string jsonContent = JsonConvert.SerializeObject(value, _settings);
                var stringContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                request.Content = stringContent;
            }

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Content headers throw here as well; the JSON content type is already set by
                    // the StringContent above.
                    request.Headers.Add(header.Key, header.Value);
                }
            }

            return await SendAsJsonAsync<TResponse>(_client, request, headers, unauthorizedException).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by every JSON helper and by Multipart: it sends the ready request and either
        /// returns the parsed body or handles the failure.
        /// </summary>
        public async static Task<HttpResponse<TResponse>> SendAsJsonAsync<TResponse>(this HttpClient _client, HttpRequestMessage request, Dictionary<string, string> headers = null, bool unauthorizedException = false)
        {
            var response = await _client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var exception = await ApiException.Create(request.RequestUri, request.Method, response, headers);

                // Throws for every failure except a 401 sent with unauthorizedException false. For
                // example, a 404 throws regardless of the flag, while a 401 with the flag false
                // falls through to the return below.
                if ((response.StatusCode != System.Net.HttpStatusCode.Unauthorized) || (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && unauthorizedException))
                {
                    Helper.Log($"{exception.Message} : {exception.StackTrace}", $"UnAuthorized Response - {request.RequestUri.AbsolutePath}");
                    throw exception;
                }

                Helper.Log($"{exception.Message} : {exception.StackTrace}", $"Unsuccess Response - {request.RequestUri.AbsolutePath}");

                // The caller must check Exception, because Body and Headers stay unset on this
                // path.
                return new HttpResponse<TResponse>() { Exception = exception, StatusCode = response.StatusCode };
            }

            TResponse body = await ReadJson<TResponse>(response);
            Dictionary<string, string> responseHeaders = response.Headers.ToDictionary(k => k.Key.ToUpper(), v => v.Value.FirstOrDefault());

            return new HttpResponse<TResponse>
            {
                StatusCode = response.StatusCode,
                Headers = responseHeaders,
                Body = body
            };
        }

        /// <summary>
        /// For any T other than string, the body is deserialized straight from the content stream,
        /// and the three readers are disposed in reverse order once Deserialize returns.
        /// </summary>
        public async static Task<T> ReadJson<T>(HttpResponseMessage response)
        {
            // A string body (GetRaw) is the content as it came, not a JSON string.
            if (typeof(T) == typeof(string))
                return (T)(object)await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                using (var sr = new System.IO.StreamReader(stream))
                {
                    using (var reader = new JsonTextReader(sr))
                    {
                        return _serializer.Deserialize<T>(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single Authorization header by joining username and password with a colon,
        /// encoding that in UTF-8 and then in Base64. For example, username a and password b give
        /// "a:b", encoded as YTpi, so the value is "Basic YTpi".
        /// </summary>
        public static Dictionary<string, string> GetHeadersWithBasicAuth(string username, string password)
        {
            var base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

            return new Dictionary<string, string>() { { "Authorization", "Basic " + base64String } };
        }
    }
}
