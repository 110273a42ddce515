/*
 * Acts as an authentication scheme that never signs a user in: authenticating, challenging and
 * forbidding all send the response to the AuthNotSetInDb action of Error through one shared
 * private helper.
 */
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mimerex.WebApp.Infrastructure.Auth
{
    public class AuthHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public AuthHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        { }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            await RedirectToAuthNotSetInDb();
            // The redirect is already set before this returns, so any request authenticated
            // through this scheme goes to that error page, and NoResult leaves the user anonymous
            // instead of reporting a failure.
            return AuthenticateResult.NoResult();
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            await RedirectToAuthNotSetInDb();
        }

        protected override async Task HandleForbiddenAsync(AuthenticationProperties properties)
        {
            await RedirectToAuthNotSetInDb();
        }

        private async Task RedirectToAuthNotSetInDb()
        {
            var url = UrlHelper.DefaultAction("AuthNotSetInDb", "Error");
            Context.Response.Redirect(url);
            await Task.CompletedTask;
        }
    }
}
