/*
 * Checks the connection status for a URL asynchronously; createClient defaults to true.
 */
using Mimerex.API.Common.Model;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface ISettingsService
    {
        Task<ConnectionStatusResult> GetConnectionStatusResultAsync(string url, bool createClient = true, CancellationToken cancellationToken = default);
    }
}
