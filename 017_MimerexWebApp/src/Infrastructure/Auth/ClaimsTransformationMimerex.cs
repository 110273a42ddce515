using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Authentication;
using System.Security.Claims;

namespace Mimerex.WebApp.Infrastructure.Auth
{
    public class ClaimsTransformationMimerex : IClaimsTransformation
    {
        private const string LoginSchemaName = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";

        /// <summary>
        /// This is an AuthenticationType for an System.Security.Claims.Claim Type 
        /// that can indicate a Windows user that does not exist as an Mimerex person 
        /// or cannot interactively login as an Mimerex person. This claim type serves 
        /// as the condition whether to redirect to the Unauthorized Web App Page.
        /// </summary>
        public const string UnauthorizedWindowsUserClaimType = "urn:mimerex:unauthorizedWindowsUser";

        private readonly IAuthenticationService authenticationService;

        public ClaimsTransformationMimerex(IAuthenticationService authenticationService)
        {
            this.authenticationService = authenticationService;
        }

        public Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
        {
            // Principals without the Windows name claim pass through unchanged, so other sign-in
            // types are not touched.
            if (!principal.Claims.Any(c => c.Type == LoginSchemaName))
                return Task.FromResult(principal);

            var username = principal.FindFirst(LoginSchemaName)?.Value;

            Person person = new Person(username);
            if (person.Authenticate(isAuthenticated: true))
            {
                var personDetails = person.Details;
                if (personDetails is not null)
                {
                    if (authenticationService.CheckPersonInteractiveLogin(personDetails))
                    {
                        // The replacement principal carries a one-day expiry counted from the
                        // current UTC time.
                        return Task.FromResult(authenticationService.CreatePrincipal(personDetails, logonExpiration: DateTime.UtcNow.AddDays(1), authenticationType: IAuthenticationService.AuthenticationType.Windows));
                    }
                }
            }

            // Reached when the person fails Windows authentication, has no details or may not log
            // in interactively. The identity has no authentication type, so it is unauthenticated
            // and carries only the marker claim with the Windows name.
            var ci = new ClaimsIdentity();
            ci.AddClaim(new Claim(UnauthorizedWindowsUserClaimType, username));
            return Task.FromResult(new ClaimsPrincipal(ci));
        }
    }
}
