/*
 * Holds two authentication handlers. BasicAuth decodes a Basic Authorization header and checks the
 * login and password through WebPerson.AuthorizeApp. It then requires the matching Person to have
 * App set and issues a ticket carrying a personId claim. WinAuth takes an identity that Windows
 * authentication has already established and maps its login to a person through
 * WebPerson.AuthorizeUser. It then adds the personId claim to that same identity. Each lookup
 * opens its own MimerexContext connection scope.
 */
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Text.Encodings.Web;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context;
using Mimerex.PortalLibs;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Mimerex.RestApi.Infrastructure.Auth
{
    public class BasicAuth : AuthenticationHandler<AuthenticationSchemeOptions>
    {

        public BasicAuth(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder) : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!Request.Headers.ContainsKey("Authorization"))
            {
                // The Basic challenge header is sent only when the header is absent, not for the
                // other failures.
                Response.Headers.Append("WWW-Authenticate", @"Basic realm=""MIMEREX REST API""");
                return Task.FromResult(AuthenticateResult.Fail("Missing Authorization header"));
            }

            var authHeader = Request.Headers["Authorization"].ToString();
            if (!authHeader.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(AuthenticateResult.Fail("Authorization header does not start with 'Basic'"));
            }

            byte[] authHeaderVal;
            try
            {
                // The prefix is removed case-insensitively. Input that is not valid Base64 throws
                // FormatException, which becomes a failed result instead of an error.
                authHeaderVal = Convert.FromBase64String(authHeader.Replace("Basic ", "", StringComparison.OrdinalIgnoreCase));
            }
            catch (FormatException)
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization header format"));
            }
            // A limit of two lets the password contain colons: "app:pa:ss" gives login "app" and
            // password "pa:ss". Input with no colon yields one part and fails below.
            var credentials = Encoding.UTF8.GetString(authHeaderVal).Split(':', 2);

            if (credentials.Length != 2)
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization header format"));
            }

            var appLogin = credentials[0];
            var appPassword = credentials[1];
            var claims = Authenticate(appLogin, appPassword);

            if (claims == null)
            {
                // A null result covers both wrong credentials and a person without the App flag.
                return Task.FromResult(AuthenticateResult.Fail($"The password is incorrect for the app '{appLogin}'"));
            }

            // Giving the identity a non-empty AuthenticationType makes the ClaimsIdentity built
            // from it report IsAuthenticated.
            var identity = new BasicAuthenticationClient
            {
                AuthenticationType = BasicAuthenticationDefaults.AuthenticationScheme,
                IsAuthenticated = true,
                Name = appLogin
            };

            var principal = new ClaimsPrincipal(new ClaimsIdentity(identity, claims));

            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name)));
        }
        private static IEnumerable<Claim> Authenticate(string login, string password)
        {
            using (var context = MimerexContext.GetConnectionScope())
            {
                var personId = WebPerson.AuthorizeApp(context.LegacyConnection, context.LegacyTransaction, login, password);
                // A personId of 0 means the login and password were rejected.
                if (personId == 0)
                {
                    return null;
                }
                var person = Person.GetById(personId);
                // Valid credentials are still refused unless the person record is marked as an
                // app.
                if (!person.App)
                {
                    return null;
                }
                var claims = new List<Claim>
                {
                    new Claim("personId",personId.ToString())
                };

                return claims;
            }
        }
    }

    /// <summary>
    /// Minimal settable IIdentity. BasicAuth uses it to seed the authentication type and name of
    /// the ClaimsIdentity it builds.
    /// </summary>
    public class BasicAuthenticationClient : IIdentity
    {
        public string AuthenticationType { get; set; }
        public bool IsAuthenticated { get; set; }
        public string Name { get; set; }
    }
    public class WinAuth : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public WinAuth(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder) : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var identity = Context.User?.Identity;
            var isWindowsIdentity = identity is System.Security.Principal.WindowsIdentity;
            // Any non-Windows or missing identity yields NoResult, so this scheme neither succeeds
            // nor fails.
            if (identity != null && isWindowsIdentity)
            {
                using (var context = MimerexContext.GetConnectionScope())
                {
                    var login = identity.Name;
                    var personId = WebPerson.AuthorizeUser(context.LegacyConnection, context.LegacyTransaction, login, out bool noUser);
                    if (personId == 0)
                    {
                        // The 401 is set on the response directly, in addition to returning the
                        // failure.
                        Context.Response.StatusCode = 401;
                        return Task.FromResult(AuthenticateResult.Fail("Windows authentication failed"));
                    }
                    var customClaims = new Claim("personId", personId.ToString());
                    ((ClaimsIdentity)identity).AddClaim(customClaims);
                    return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(Context.User, this.Scheme.Name)));
                }
            }
            else
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
        }
    }
}
