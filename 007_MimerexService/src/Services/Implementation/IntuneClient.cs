/*
 * Fetches Microsoft Graph device management data over HTTP, retrying on HTTP 429 and following
 * OData paging. The paged readers call the rate-limited getter once per page, and that getter runs
 * the plain getter under Retry.Do. The plain getter builds a bearer header for the tenant
 * configured for the Intune software library feature, sends a GET, and maps 404, 429 and other
 * failures to exceptions. A single HttpClient is created per instance and reused for every
 * request.
 */
namespace Mimerex.Service.Services.Implementation;

internal class IntuneClient : ServiceBase, IIntuneClient
{
    private readonly IAzureAdService azureAdService;
    private readonly IMSEntraTenantService mSEntraTenantService;
    private readonly HttpClient httpClient;

    public IntuneClient(IAzureAdService azureAdService, ILogger<IntuneClient> logger, IMSEntraTenantService mSEntraTenantService) : base(logger)
    {
        httpClient = new HttpClient();
        this.azureAdService = azureAdService;
        this.mSEntraTenantService = mSEntraTenantService;
    }

    /// <summary>
    /// Follows NextLink until it is absent, appending each page's Value. A page without Value adds
    /// nothing, and a body that deserializes to null ends the loop.
    /// </summary>
    public async Task<IEnumerable<T>> GetGraphPaginatedData<T>(string url, CancellationToken cancellationToken)
    {
        var result = new List<T>();
        do
        {
            var response = await GetGraphApiResponseRetryRateLimit(url, cancellationToken);

            // Checked after each fetch, so cancellation stops paging before the page is parsed.
            cancellationToken.ThrowIfCancellationRequested();

            var oDataResponse = JsonConvert.DeserializeObject<Models.Intune.OData<IEnumerable<T>>>(response);

            result.AddRange(oDataResponse?.Value ?? Array.Empty<T>());

            url = oDataResponse?.NextLink ?? string.Empty;

        } while (!string.IsNullOrEmpty(url));

        return result;
    }

    public async Task<IEnumerable<T>> GetGraphPaginatedFilteredData<T>(string url, Func<IEnumerable<T>, IEnumerable<T>> filter, CancellationToken cancellationToken)
    {
        var result = new List<T>();
        do
        {
            var response = await GetGraphApiResponseRetryRateLimit(url, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            var oDataResponse = JsonConvert.DeserializeObject<Models.Intune.OData<IEnumerable<T>>>(response);

            // The filter runs on each page, so only the kept items accumulate across pages.
            result.AddRange(filter(oDataResponse?.Value ?? Array.Empty<T>()));

            url = oDataResponse?.NextLink ?? string.Empty;

        } while (!string.IsNullOrEmpty(url));

        return result;
    }

    public async Task<string> GetGraphApiResponseSubUrl(string subUrl, CancellationToken cancellationToken)
    {
        // The subUrl is appended unescaped under the v1.0 deviceManagement root, and this path has
        // no retry.
        var response = await GetGraphApiResponse($"https://graph.microsoft.com/v1.0/deviceManagement/{subUrl}", cancellationToken);

        return response;
    }

    public async Task<string> GetGraphApiResponseRetryRateLimit(string url, CancellationToken cancellationToken)
    {
        // Makes up to 7 attempts with a 1-second starting interval. Any failure other than 429 is
        // rethrown from the handler, which ends retrying at once. Seven 429s in a row end in an
        // AggregateException.
        var response = await Utils.Retry.Do(async () =>
        {
            return await GetGraphApiResponse(url, cancellationToken);
        },
        TimeSpan.FromSeconds(1),
        maxAttemptCount: 7,
        exceptionHandling: (List<Exception> exceptions, TimeSpanWrapper timeSpanWrapper) =>
        {
            if(exceptions.Last() is not TooManyRequestsException)
            {
                throw exceptions.Last();
            }

            var tooManyRequestsException = exceptions.Last() as TooManyRequestsException;
            if(timeSpanWrapper is not null)
            {
                if(tooManyRequestsException is not null)
                    tooManyRequestsException.LastWaitingTime = timeSpanWrapper.RetryInterval;

                // double the wait time, if retryAfter is not set
                timeSpanWrapper.RetryInterval = tooManyRequestsException?.RetryAfter ?? (timeSpanWrapper.RetryInterval *= 2);
            }
        },
        retryLogging: () =>
        {
            logger.LogDebug("Retrying fetching Graph API data. Reason: Rate limiting");
        });

        return response;
    }

    public async Task<string> GetGraphApiResponse(string url, CancellationToken cancellationToken)
    {
        // Uses the first Entra tenant entry for the Intune software library feature. When there is
        // none, null is passed as the tenant id.
        string accessTokenHeader = azureAdService.GetApiAuthProvider().GetAuthorizationHeaderValue("https://graph.microsoft.com/.default", Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.AsyncService,mSEntraTenantService.GetByFeature(API.Common.MSEntraTenant.Feature.MSIntuneSoftwareLibrary)
            .FirstOrDefault()?
            .AzureTenantId);
        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
        httpRequestMessage.Headers.Authorization = AuthenticationHeaderValue.Parse(accessTokenHeader);
        var httpResponseMessage = await httpClient.SendAsync(httpRequestMessage, cancellationToken);

        // 404 and 429 get their own exception types, so callers and the retry handler can tell
        // them apart.
        if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            throw new ResourceNotFoundException();
        }

        if (httpResponseMessage.StatusCode == HttpStatusCode.TooManyRequests)
        {
            // The delta is null when the Retry-After header is missing or carries a date instead.
            throw new TooManyRequestsException(httpResponseMessage.Headers.RetryAfter?.Delta);
        }

        if (!httpResponseMessage.IsSuccessStatusCode)
        {
            // Any other failure carries the reason phrase, the URL and the status code.
            throw new HttpRequestException(httpResponseMessage.ReasonPhrase + ", URL: " + url, null, httpResponseMessage.StatusCode);
        }

        var response = await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        return response;
    }

}
