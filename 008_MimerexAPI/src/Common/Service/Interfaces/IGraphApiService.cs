/*
 * Sends Microsoft Graph requests for a tenant under an application type and returns the raw
 * response string. One variant retries when the request is rate limited. The generic methods
 * collect paginated results into IEnumerable<T>, and the filtered one applies a caller-supplied
 * function to the items. All four methods require a cancellation token.
 */
using Mimerex.API.Context;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IGraphApiService
{
    Task<string> GetGraphApiResponse(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken);
    Task<string> GetGraphApiResponseRetryRateLimit(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken);
    Task<IEnumerable<T>> GetGraphPaginatedFilteredData<T>(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, Func<IEnumerable<T>, IEnumerable<T>> filter, CancellationToken cancellationToken);
    Task<IEnumerable<T>> GetGraphPaginatedData<T>(string url, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId, CancellationToken cancellationToken);
}
