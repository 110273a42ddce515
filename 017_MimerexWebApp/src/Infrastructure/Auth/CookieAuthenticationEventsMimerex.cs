using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Infrastructure.Auth
{
    public class CookieAuthenticationEventsMimerex : CookieAuthenticationEvents
    {
        private IAuthenticationService authenticationService;

        /// <summary>
        /// A session is force-refreshed once this share of its lifetime has passed. For example, a
        /// cookie issued with a 60-minute lifetime is refreshed after 51 minutes.
        /// </summary>
        private static readonly float forceRefreshFraction = 0.85f;

        public CookieAuthenticationEventsMimerex(IAuthenticationService authenticationService) : base()
        {
            this.authenticationService = authenticationService;
        }

        public async override Task ValidatePrincipal(CookieValidatePrincipalContext context)
        {
            // A principal without a parseable person id is rejected, which also signs the cookie
            // out.
            int? loggedInPersonId = authenticationService.ParsePersonIdFromClaimsPrincipal(context.Principal);
            if (!loggedInPersonId.HasValue)
            {
                context.RejectPrincipal();
                return;
            }

            var sessionGuidIdentityClaim = context.Principal?.FindFirst("SessionGuid")?.Value;
            var ipAddress = context.HttpContext.Connection.RemoteIpAddress?.ToString();

            // The person is cached per id for five minutes, so a change to that person's login
            // rights can take up to five minutes to reject existing cookies.
            var person = CacheUtil.GetOrCreateCachedItem($"CookieAuthenticationEventsMimerex_{loggedInPersonId.Value}", () => tPerson.Get(loggedInPersonId.Value), minutes: 5);

            // The awaited session check comes last, so it runs only when the cheaper checks have
            // passed.
            if (loggedInPersonId <= 0 || !authenticationService.CheckPersonInteractiveLogin(person) || string.IsNullOrEmpty(sessionGuidIdentityClaim) || !(await authenticationService.CheckActiveSessionAsync(sessionGuidIdentityClaim, ipAddress, loggedInPersonId.Value)))
            {
                context.RejectPrincipal();
                return;
            }

            // Because AD FS tokens expire every 60 - 90 minutes, we need to refresh the token periodically.
            // It is impossible to refresh the token upon any user action, because of this statement:
            // "Calling RejectPrincipal on CookieValidateContext will also trigger a call to SignOutAsync which will delete the AuthenticationCookie.
            //  This is the default behavior because the security stamp has changed."
            // (taken from https://learn.microsoft.com/en-us/aspnet/core/security/authentication/cookie?view=aspnetcore-8.0)
            // So the token is refreshed only upon requests that won't interrupt the user's work on a page,
            // i.e. these must be GET, non-AJAX (no modal window or tooltip) and not a GetActHtml request.
            if (isRequestSafeToRefresh(context.HttpContext.Request) && isTimeForRefresh(context))
            {
                context.RejectPrincipal();
                return;
            }
        }

        private bool isRequestSafeToRefresh(HttpRequest httpRequest)
        {
            // An X-Requested-With value of XMLHttpRequest marks AJAX calls, which are excluded
            // just like non-GET requests.
            return httpRequest.Method == "GET" && httpRequest.Headers.XRequestedWith != "XMLHttpRequest" && !httpRequest.Path.Value.Contains("GetActHtml", StringComparison.InvariantCultureIgnoreCase);
        }

        private bool isTimeForRefresh(CookieValidatePrincipalContext context)
        {
            // Without both timestamps no refresh is forced, and the cookie stays valid until its
            // own expiry.
            if (context.Properties.IssuedUtc.HasValue && context.Properties.ExpiresUtc.HasValue)
            {
                return (context.Properties.ExpiresUtc.Value - context.Properties.IssuedUtc.Value).TotalSeconds * forceRefreshFraction < (DateTimeOffset.UtcNow - context.Properties.IssuedUtc.Value).TotalSeconds;
            }

            return false;
        }
    }
}
