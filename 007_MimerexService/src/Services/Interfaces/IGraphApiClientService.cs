/*
 * Asynchronously yields a GraphApiClient for a client ID, tenant ID and secret; impersonationEmail
 * defaults to null.
 */
using Mimerex.Service.Infrastructure.EmailClient;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IGraphApiClientService
    {
        Task<GraphApiClient> GetAsync(string clientId, string tenantId, string clientSecret, string impersonationEmail = null, CancellationToken cancellationToken = default);
    }
}
