/*
 * Combines four custom apps client interfaces, one from this namespace and three from the AM and
 * SD namespaces. It adds a health check that returns the raw HttpResponseMessage for a URL.
 */
using System.Net.Http;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IInternalCustomAppsClientService
    : ICustomAppsClientService,
        AM.Service.Interfaces.IAMCustomAppsClientService,
        SD.Service.Interfaces.ISDCustomAppsClientService,
        SD.Service.Interfaces.ICommonCustomAppsClientService
{
    Task<HttpResponseMessage> CheckHealthStatus(string url, CancellationToken cancellationToken);
}
