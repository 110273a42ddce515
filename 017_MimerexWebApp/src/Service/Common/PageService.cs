/*
 * Checks whether a URL's host is in a semicolon-separated allow list stored in a database
 * property. It also fetches a URL to see whether its response headers forbid embedding it in a
 * frame.
 */
using Mimerex.API.Common;

namespace Mimerex.WebApp.Service.Common
{
    public class PageService(IHttpClientFactory httpClientFactory) : Interfaces.IPageService
    {
        private IHttpClientFactory httpClientFactory = httpClientFactory;

        public bool IsDomainAllowed(string url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "https://" + url;
            }

            var isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

            var allowedDomains = DbProperty.WebApp_AllowedCustomPageDomains;

            // An invalid URL or an unset allow list means not allowed.
            if (!isValidUrl || allowedDomains == null)
            {
                return false;
            }

            var domainWithScheme = uri.Scheme + Uri.SchemeDelimiter + uri.Host;

            var domainWithoutScheme = uri.Host;

            return allowedDomains.Split(';').Any(d => d.Trim().Equals(domainWithScheme, StringComparison.OrdinalIgnoreCase) ||
                                                       d.Trim().Equals(domainWithoutScheme, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Any exception, including network errors, timeouts and cancellation, returns false. Only
        /// the first value of each header is checked. The frame-ancestors test is a case-sensitive
        /// substring match, so other frame-ancestors values are allowed.
        /// </summary>
        public async Task<bool> IsDomainInIframeAllowedAsync(string url, CancellationToken cancellationToken)
        {
            using var client = httpClientFactory.CreateClient();
            try
            {
                var response = await client.GetAsync(url, cancellationToken);

                if (response.Headers.Contains("X-Frame-Options"))
                {
                    var xFrameOptions = response.Headers.GetValues("X-Frame-Options").FirstOrDefault();
                    if (xFrameOptions!.Equals("DENY", StringComparison.OrdinalIgnoreCase) ||
                        xFrameOptions.Equals("SAMEORIGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }

                if (response.Headers.Contains("Content-Security-Policy"))
                {
                    var csp = response.Headers.GetValues("Content-Security-Policy").FirstOrDefault();
                    if (csp!.Contains("frame-ancestors 'none'") || csp.Contains("frame-ancestors 'self'"))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
