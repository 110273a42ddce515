/*
 * Sets up JWT bearer validation for Entra ID tokens and ties each accepted token to an account.
 * Options is handed to the JwtBearer setup. Its issuer and audience validators build their
 * accepted lists from the configured application at validation time. Its OnTokenValidated event
 * then runs AuthenticateAad. App-only tokens are looked up in tPerson by client and tenant id, and
 * user tokens by object id. Both lookups go through cached lazy maps that expire after
 * CacheExpirationMinutes.
 */
using System.Security.Claims;
using Dapper;
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.RestApi.Infrastructure.Helpers;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

namespace Mimerex.RestApi.Infrastructure.Auth
{
    /// <summary>
    /// Bearer-token validation against the Entra ID application of this API (the logic of the older
    /// AadAuthProvider): issuers of the configured tenant, the application (or the additional
    /// audience) as audience, and each token mapped to a person or app account, which becomes the
    /// "personId" claim.
    /// </summary>
    public static class AadAuth
    {
        /// <summary>
        /// Lifetime in minutes of both cached lookup maps, "AppAccounts" and
        /// "PersonAzureObjectIds".
        /// </summary>
        private const int CacheExpirationMinutes = 5;

        public static void Options(JwtBearerOptions options)
        {
            // Keys for every tenant come from the shared "common" metadata, so restricting tokens
            // to one tenant is left to the IssuerValidator below.
            options.MetadataAddress = "https://login.microsoftonline.com/common/.well-known/openid-configuration";
            options.Challenge = "Bearer realm=\"MIMEREX REST API\"";
            // Inbound mapping turns short claim names such as oid and tid into the long
            // schemas.microsoft.com claim types that AuthenticateAad searches for.
            options.MapInboundClaims = true;
            options.TokenValidationParameters = new TokenValidationParameters
            {
                // The application is read from the configuration when a token arrives, so an API
                // without Entra ID still starts.
                IssuerValidator = (issuer, token, prms) =>
                {
                    var tenantId = AzureADHelper.GetApp().AppConfig.TenantId;
                    var validIssuers = new List<string>
                    {
                        $"https://login.microsoftonline.com/{tenantId}/",
                        $"https://login.microsoftonline.com/{tenantId}/v2.0",
                        $"https://login.windows.net/{tenantId}/",
                        $"https://login.microsoft.com/{tenantId}/",
                        $"https://sts.windows.net/{tenantId}/"
                    };
                    if (validIssuers.Contains(issuer))
                    {
                        return issuer;
                    }

                    throw new SecurityTokenInvalidIssuerException("Issuer does not match any of the valid issuers provided for this application.");
                },
                AudienceValidator = (audiences, token, prms) =>
                {
                    // A token with no aud claim is rejected by returning false instead of
                    // throwing.
                    if (audiences == null)
                    {
                        return false;
                    }

                    var clientId = AzureADHelper.GetApp().AppConfig.ClientId;
                    var validAudiences = new List<string>
                    {
                        clientId,
                        $"api://{clientId}"
                    };
                    var additionalAudience = AzureADHelper.GetAdditionalAudience();
                    if (!string.IsNullOrEmpty(additionalAudience))
                    {
                        validAudiences.Add(additionalAudience);
                    }

                    if (audiences.Any(validAudiences.Contains))
                    {
                        return true;
                    }

                    throw new SecurityTokenInvalidAudienceException("Audience does not match any of the valid audiences provided for this application.");
                }
            };
            options.Events = new JwtBearerEvents
            {
                OnTokenValidated = context =>
                {
                    // Runs only after signature, lifetime, issuer and audience checks have passed.
                    AuthenticateAad(context);
                    return Task.CompletedTask;
                }
            };
        }

        private static void AuthenticateAad(TokenValidatedContext context)
        {
            var identity = context.Principal?.Identity as ClaimsIdentity;
            string azureObjectId = identity?.Claims?.FirstOrDefault(x => x.Type == "http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value;

            // A token without an object id gets no personId claim and is not failed here either.
            if (String.IsNullOrEmpty(azureObjectId))
            {
                return;
            }

            // The idtyp claim is "app" for tokens issued to an application itself rather than to a
            // user.
            bool isAppType = identity?.Claims?.FirstOrDefault(x => x.Type == "idtyp")?.Value == "app";

            int? accountId;

            if (isAppType)
            {
                // the app account is looked up by the client id and tenant id in the access token.
                string clientId = GetClientIdFromToken(identity);
                string tenantId = identity?.Claims?.FirstOrDefault(x => x.Type == "http://schemas.microsoft.com/identity/claims/tenantid")?.Value;

                accountId = GetAppAccountId(clientId, tenantId);
            }
            else
            {
                accountId = GetPersonByAzureObjectId(azureObjectId);
            }

            // Both branches resolve to a tPerson id. When no account is found, the token is
            // rejected.
            if (accountId.HasValue)
            {
                // Downstream code reads the account from this claim, not from the token's own
                // identifiers.
                identity.AddClaim(new Claim("personId", accountId.ToString()));
            }
            else
            {
                // Fail turns the already validated token into an authentication failure for this
                // request.
                context.Fail("No account matches the token.");
            }
        }

        /// <summary>
        /// Reads the client id from the "appid" claim, or from the "azp" claim when "appid" is missing.
        /// </summary>
        private static string GetClientIdFromToken(ClaimsIdentity identity) =>
            identity?.Claims?.FirstOrDefault(x => x.Type == "appid")?.Value ??
            identity?.Claims?.FirstOrDefault(x => x.Type == "azp")?.Value;

        private static int? GetAppAccountId(string clientId, string tenantId)
        {
            var cachedMapping = CacheUtil.GetOrCreateCachedItem("AppAccounts",
                () => new LazyLoadMap<(string ClientId, string TenantId), int?>(GetAppAccountByClientTenantId),
                TimeSpan.FromMinutes(CacheExpirationMinutes), CacheUtil.SpecialCacheFlags.None);

            // Either half of the key may be null when the token lacks the claims, and the query
            // then finds no row.
            return cachedMapping.GetOrCreateValue((clientId, tenantId));
        }

        private static int? GetPersonByAzureObjectId(string azureObjectId)
        {
            var cachedMapping = CacheUtil.GetOrCreateCachedItem("PersonAzureObjectIds",
                () => new LazyLoadMap<string, int?>(GetPersonIdByAzureObjectId),
                TimeSpan.FromMinutes(CacheExpirationMinutes), CacheUtil.SpecialCacheFlags.None);

            return cachedMapping.GetOrCreateValue(azureObjectId);
        }

        /// <summary>
        /// Only the object id is passed as a search value; a null id becomes an empty string.
        /// </summary>
        private static int? GetPersonIdByAzureObjectId(string azureObjectId) => Person.GetByAzureIdSidOrEmail(azureObjectId ?? "", null, null)?.iPersonId;

        private static int? GetAppAccountByClientTenantId((string ClientId, string TenantId) key)
        {
            using (var scope = MimerexContext.GetConnectionScope())
            {
                // ExecuteScalar yields null when no row matches, which makes AuthenticateAad fail
                // the token. Only app accounts that are neither removed nor disabled qualify. The
                // query is parameterized on client and tenant id.
                return scope
                    .Connection
                    .ExecuteScalar<int?>(
                        @"SELECT top 1 iPersonId FROM tPerson where App = 1 and dPersonRemoved is null and bPersonAccountDisabled = 0 and AadAppClientId = @clientId and AadAppTenantId = @tenantId",
                        new
                        {
                            clientId = key.ClientId,
                            tenantId = key.TenantId
                        });
            }
        }
    }
}
