/*
 * Decides whether a URL may be shown as a custom page. IsDomainAllowed checks the URL's host
 * against a semicolon-separated allow list from DbProperty, and IsDomainInIframeAllowedAsync
 * requests the page and reads its framing headers. The two checks are independent; neither calls
 * the other.
 */
using Mimerex.API.Common;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class PageService : IPageService
    {
        public bool IsDomainAllowed(string url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "https://" + url;
            }

            bool isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out var uriResult)
                            && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            var allowedDomains = DbProperty.WebApp_AllowedCustomPageDomains;

            if (!isValidUrl || allowedDomains == null)
            {
                return false;
            }

            var domainWithScheme = uriResult.Scheme + "://" + uriResult.Host;
            var domainWithoutScheme = uriResult.Host;

            var domains = allowedDomains.Split(';');
            return domains.Any(d =>
                d.Trim().Equals(domainWithScheme, StringComparison.OrdinalIgnoreCase) ||
                d.Trim().Equals(domainWithoutScheme, StringComparison.OrdinalIgnoreCase));
        }


        public async Task<bool> IsDomainInIframeAllowedAsync(string url)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var response = await client.GetAsync(url);
                    // Only the first value of each header is read, and only response headers, not
                    // content headers, are inspected; the status code is not checked.
                    if (response.Headers.Contains("X-Frame-Options"))
                    {
                        var xFrameOptions = response.Headers.GetValues("X-Frame-Options").FirstOrDefault();
                        if (xFrameOptions.Equals("DENY", StringComparison.OrdinalIgnoreCase) ||
                            xFrameOptions.Equals("SAMEORIGIN", StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }

                    if (response.Headers.Contains("Content-Security-Policy"))
                    {
                        var csp = response.Headers.GetValues("Content-Security-Policy").FirstOrDefault();
                        // This is a case-sensitive substring test, so a policy of frame-ancestors
                        // 'self' followed by further sources also returns false.
                        if (csp.Contains("frame-ancestors 'none'") || csp.Contains("frame-ancestors 'self'"))
                        {
                            return false;
                        }
                    }

                    return true;
                }
                catch (Exception)
                {
                    // Any request failure, including an invalid or relative URL, yields false.
                    return false;
                }
            }
        }
    }
}
