/*
 * Holds a URL and two flags about whether its domain is allowed, directly and inside an iframe; it
 * has no behavior.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.Context;

namespace Mimerex.WebApp.Models.Common
{
    public class PageModel
    {
        public string Url { get; set; }
        public bool IsDomainAllowed { get; set; }
        public bool IsDomainInIframeAllowed { get; set; }
    }
}
