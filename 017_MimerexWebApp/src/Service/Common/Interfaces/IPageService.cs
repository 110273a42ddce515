/*
 * Checks a URL's domain, both directly and for iframe embedding; the iframe check is asynchronous.
 */
namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IPageService
    {
        bool IsDomainAllowed(string url);
        Task<bool> IsDomainInIframeAllowedAsync(string url, CancellationToken cancellationToken);
    }
}
