/*
 * Resolves which server a derived API service talks to and builds the headers its requests carry.
 * The base URL is looked up again on every call from the user's current environment, falling back
 * to static config when there is none, so switching environments takes effect on the next request.
 * Derived classes share the HttpClient passed in, whose timeout is forced to 120 seconds at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Alrerel.Core;
using Alrerel.Interfaces;
using AppEnvironment = Alrerel.Core.AppEnvironment;

namespace Alrerel.Services
{
    public abstract class BaseApiService
    {
        public enum ServiceType
        {
            MobileService,
            IncidentService
        }

        protected int DefaultTimeout = 10000;

        public string GetBaseURL()
        {
            var environment = userSettings?.Environment;
            switch (serviceType)
            {
                case ServiceType.MobileService:
                    return environment == null ? Config.BaseUrl : environment.MobileServiceUrl;
                case ServiceType.IncidentService:
                    return environment == null ? Config.IncidentServiceBaseUrl : environment.MobileIncidentServiceUrl;
                default:
                    // Reached only for a service type outside the two named members, and this is
                    // the one place the constructor's baseUrl is returned.
                    return _baseUri;
            }
        }

        protected BaseApiService(string baseUrl, Func<string> getToken, HttpClient httpClient,
            IUserSettings userSettings, ServiceType serviceType)
        {
            this.userSettings = userSettings;
            this.serviceType = serviceType;
            _baseUri = baseUrl;
            _getToken = getToken;

            HttpClient = httpClient;
            // HttpClient rejects a Timeout change once it has sent a request, so the client must
            // be unused when it is passed in.
            HttpClient.Timeout = System.TimeSpan.FromSeconds(120);
        }

        protected Dictionary<string, string> GetHeaders(bool initiatorApi = false)
        {
                // The token callback runs on each call, so every request gets the token current at
                // that moment.
                var dictionary = new Dictionary<string, string>
                {
                    {"Authorization", $"Bearer {_getToken()}"},
                    {"X-VERSION", "2.0.0"}
                };
                if (initiatorApi)
                {
                    dictionary.Add("X-INITIATOR", "true");
                }

                return dictionary;
        }


        protected string _baseUri;

        protected virtual string BaseUrl => GetBaseURL();
        private readonly Func<string> _getToken;
        protected readonly HttpClient HttpClient;
        private IUserSettings userSettings;
        private ServiceType serviceType;
    }
}
