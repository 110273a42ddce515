/*
 * Registers the four authentication schemes (AAD JWT bearer, Basic, Windows and SCIM) and sets up
 * authorization around them. Requests are split between a default policy and a SCIM-only named
 * policy.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;

namespace Mimerex.RestApi.Infrastructure.Auth
{
    public static class AuthPolicy
    {
        public static void SetUpAuthPolicy(this WebApplicationBuilder builder)
        {
            // "Bearer" is the default scheme. The other three schemes run only when a policy names
            // them.
            builder.Services.AddAuthentication("Bearer")
                .AddJwtBearer("Bearer", AadAuth.Options)
                .AddScheme<AuthenticationSchemeOptions, BasicAuth>(BasicAuthenticationDefaults.AuthenticationScheme, null)
                .AddScheme<AuthenticationSchemeOptions, WinAuth>(WinAuthDefaults.AuthenticationScheme, null)
                .AddScheme<AuthenticationSchemeOptions, ScimAuth>(ScimAuthDefaults.AuthenticationScheme, null);

            builder.Services.AddAuthorization(opt =>
            {
                // The default policy accepts any of Bearer, Basic or WinAuth but not SCIM. A SCIM
                // identity can therefore reach only endpoints that name the SCIM policy.
                var defaultAuthorizationPolicyBuilder = new AuthorizationPolicyBuilder("Bearer", BasicAuthenticationDefaults.AuthenticationScheme, WinAuthDefaults.AuthenticationScheme);
                defaultAuthorizationPolicyBuilder = defaultAuthorizationPolicyBuilder.RequireAuthenticatedUser();
                opt.DefaultPolicy = defaultAuthorizationPolicyBuilder.Build();
                var scimAuthorizationPolicyBuilder = new AuthorizationPolicyBuilder(ScimAuthDefaults.AuthenticationScheme);
                // The Scim=true claim is added only by ScimAuth, so this policy rejects identities
                // from the other schemes.
                scimAuthorizationPolicyBuilder.RequireClaim("Scim", "true");
                opt.AddPolicy(ScimAuthDefaults.AuthenticationPolicy, scimAuthorizationPolicyBuilder.Build());
                // The fallback applies to endpoints without any authorization attribute, so they
                // too require an authenticated user. AllowAnonymous, as on the controllers, still
                // bypasses it.
                opt.FallbackPolicy = defaultAuthorizationPolicyBuilder.Build();
            });
        }
    }
}
