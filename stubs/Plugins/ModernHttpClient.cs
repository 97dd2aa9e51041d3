// Stand-in of ModernHttpClient: only the members Alrerel calls; requests really go out through HttpClientHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class TLSConfig
    {
        /// <summary>True accepts any server certificate (never in production).</summary>
        public bool DangerousAcceptAnyServerCertificateValidator { get; set; }
    }

    public class NativeCookieHandler
    {
        internal CookieContainer Container { get; } = new CookieContainer();

        public List<Cookie> Cookies => Container.GetAllCookies().Cast<Cookie>().ToList();

        public void SetCookies(IEnumerable<Cookie> cookies)
        {
            foreach (var cookie in cookies)
            {
                Container.Add(cookie);
            }
        }
    }

    public class NativeMessageHandler : HttpClientHandler
    {
        public NativeMessageHandler() : this(false, new TLSConfig())
        {
        }

        /// <summary>
        /// throwOnCaptiveNetwork is ignored here, whereas ModernHttpClient uses it to throw when a
        /// captive network portal answers in place of the server.
        /// </summary>
        public NativeMessageHandler(bool throwOnCaptiveNetwork, TLSConfig tlsConfig, NativeCookieHandler cookieHandler = null, IWebProxy proxy = null)
        {
            if (tlsConfig?.DangerousAcceptAnyServerCertificateValidator == true)
            {
                ServerCertificateCustomValidationCallback = DangerousAcceptAnyServerCertificateValidator;
            }
            if (cookieHandler != null)
            {
                CookieContainer = cookieHandler.Container;
            }
            if (proxy != null)
            {
                Proxy = proxy;
                UseProxy = true;
            }
        }

        /// <summary>Asks every server and proxy on the way not to answer from a cache.</summary>
        public bool DisableCaching { get; set; }

        /// <summary>Time allowed for one request, on top of HttpClient's own.</summary>
        public TimeSpan? Timeout { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (DisableCaching)
            {
                request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
            }
            if (!Timeout.HasValue)
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(Timeout.Value);
                try
                {
                    return await base.SendAsync(request, timeout.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException($"The request to {request.RequestUri} timed out after {Timeout.Value}.", ex);
                }
            }
        }
    }
}
