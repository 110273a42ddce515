/*
 * Reads data from Microsoft Graph over a shared HttpClient. Each request gets a fresh
 * Authorization header from the configured authentication provider for the Graph .default scope.
 * Non-success statuses become exceptions, with 404, 429 and all other failures each mapped to
 * their own type. GetGraphApiResponseRetryRateLimit wraps a single request in Retry.Do so that
 * rate-limit responses are retried while other failures are rethrown. The two paging methods call
 * it once per page, follow each page's next link and gather every page into one list.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.GraphApi;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.API.Utils;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    public class GraphApiService : ServiceBase, IGraphApiService
    {
        /// <summary>
        /// Scope sent to the token provider; .default asks for the permissions already granted to
        /// the application instead of naming them one by one.
        /// </summary>
        private const string GraphApiScopeUrl = "https://graph.microsoft.com/.default";

        private readonly HttpClient httpClient;

        public GraphApiService(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        /// <summary>
        /// Requests url, appends that page's Value items, then replaces url with the page's
        /// NextLink and repeats until no link comes back. A page that deserializes to null or has
        /// no Value adds nothing, and a null page also ends the loop. Example: pages of 100, 100
        /// and 20 items yield one list of 220.
        /// </summary>
        public async Task<IEnumerable<T>> GetGraphPaginatedData<T>(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken)
        {
            var result = new List<T>();
            
            do
            {
                var jsonResponse = await GetGraphApiResponseRetryRateLimit(url, applicationType, tenantId, cancellationToken);
                // Checked after each page so a cancelled caller stops before the page is parsed or
                // the next one is requested.
                cancellationToken.ThrowIfCancellationRequested();

                var odata = JsonConvert.DeserializeObject<OData<IEnumerable<T>>>(jsonResponse);
                result.AddRange(odata?.Value ?? Array.Empty<T>());

                url = odata?.NextLink ?? string.Empty;
            }
            while (!string.IsNullOrEmpty(url));

            return result;
        }

        /// <summary>
        /// Same paging loop as GetGraphPaginatedData, but each page goes through filter before it
        /// is added, so the filter sees one page at a time and never the whole result.
        /// </summary>
        public async Task<IEnumerable<T>> GetGraphPaginatedFilteredData<T>(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, Func<IEnumerable<T>, IEnumerable<T>> filter, CancellationToken cancellationToken)
        {
            var result = new List<T>();

            do
            {
                var jsonResponse = await GetGraphApiResponseRetryRateLimit(url, applicationType, tenantId, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                var odata = JsonConvert.DeserializeObject<OData<IEnumerable<T>>>(jsonResponse);
                result.AddRange(filter(odata?.Value ?? Array.Empty<T>()));

                url = odata?.NextLink ?? string.Empty;
            }
            while (!string.IsNullOrEmpty(url));

            return result;
        }

        /// <summary>
        /// Runs GetGraphApiResponse through Retry.Do with a one-second starting interval and a
        /// count of 7; the exception handler decides whether another attempt is made and how long
        /// the next wait is.
        /// </summary>
        public async Task<string> GetGraphApiResponseRetryRateLimit(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken)
        {
            return await Retry.Do(async () =>
            {
                return await GetGraphApiResponse(url, applicationType, tenantId, cancellationToken);
            }, TimeSpan.FromSeconds(1), 7,
            (exceptions, timeSpanWrapper) =>
            {
                // Any failure other than rate limiting, such as a 404 or a 500, is rethrown at
                // once instead of being retried.
                if (exceptions.Last() is not TooManyRequestsException tooManyRequestsException)
                    throw exceptions.Last();

                if (timeSpanWrapper != null)
                {
                    if (tooManyRequestsException != null)
                        tooManyRequestsException.LastWaitingTime = timeSpanWrapper.RetryInterval;

                    // Records the wait just used on the exception, then takes the server's
                    // Retry-After delay when present and otherwise doubles the interval: 1 s, 2 s,
                    // 4 s and so on.
                    timeSpanWrapper.RetryInterval = tooManyRequestsException?.RetryAfter ?? timeSpanWrapper.RetryInterval * 2;
                }
            }, () =>
            {
                Log.Debug("Retrying fetching Graph API data. Reason: Rate limiting");
            });
        }

        public async Task<string> GetGraphApiResponse(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Fetched on every call, so each retry attempt and each page asks the provider again;
            // the returned string is parsed into scheme and parameter for the request.
            var auth = ProviderSetting.WebServiceAuthenticationProvider.GetAuthorizationHeaderValue(GraphApiScopeUrl, applicationType, tenantId);
            request.Headers.Authorization = AuthenticationHeaderValue.Parse(auth);

            var response = await httpClient.SendAsync(request, cancellationToken);
            
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new ResourceNotFoundException();

            if (response.StatusCode == HttpStatusCode.TooManyRequests)
                throw new TooManyRequestsException(response.Headers.RetryAfter?.Delta);

            // Carries the reason phrase, the URL and the status code so the failing page can be
            // identified.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{response.ReasonPhrase}, URL: {url}", null, response.StatusCode);

            var result = await response.Content.ReadAsStringAsync(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            return result;
        }
    }
}
