/*
 * Validates Azure AD bearer tokens for the OWIN pipeline and maps each accepted token to a tPerson
 * row id, which is added to the identity as a "personId" claim. DefaultAuthOptions checks the
 * issuer and audience against the configured tenant and client ids, and takes signing keys from
 * the OpenID Connect discovery document. OnValidateIdentity then runs AuthenticateAad, which uses
 * the "idtyp" claim to choose the app or the user path. Each path reads a LazyLoadMap held in
 * CacheUtil whose loader queries the database. A token that maps to no account is rejected.
 */
using Mimerex.API.Common;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Rest.Api.Utils.Helpers;
using Dapper;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin.Security.Jwt;
using Microsoft.Owin.Security.OAuth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Infrastructure.Auth
{
    public static class AadAuthProvider
    {
        private const int CacheExpirationMinutes = 5;

        /// <summary>
        /// Expression-bodied, so each read builds a new options object with new validator
        /// delegates.
        /// </summary>
        public static OAuthBearerAuthenticationOptions DefaultAuthOptions => new OAuthBearerAuthenticationOptions
        {
            AccessTokenFormat = new JwtFormat(
                new TokenValidationParameters
                {
                    IssuerValidator = (issuer, token, prms) =>
                    {
                        // The tenant id is read on every validation, and matching is exact, so the
                        // trailing slash and the "/v2.0" suffix must match too.
                        var validIssuers = new List<string>
                        {
                            $"https://login.microsoftonline.com/{AzureADHelper.App.AppConfig.TenantId}/",
                            $"https://login.microsoftonline.com/{AzureADHelper.App.AppConfig.TenantId}/v2.0",
                            $"https://login.windows.net/{AzureADHelper.App.AppConfig.TenantId}/",
                            $"https://login.microsoft.com/{AzureADHelper.App.AppConfig.TenantId}/",
                            $"https://sts.windows.net/{AzureADHelper.App.AppConfig.TenantId}/"
                        };
                        // Returning the issuer marks it valid; any other issuer ends validation
                        // with the exception below.
                        if (validIssuers.Contains(issuer))
                        {
                            return issuer;
                        }

                        throw new SecurityTokenInvalidIssuerException("Issuer does not match any of the valid issuers provided for this application.");
                    },
                    AudienceValidator = (audience, token, prms) =>
                    {
                        // A token without audiences is refused by returning false rather than by
                        // throwing.
                        if (audience == null)
                        {
                            return false;
                        }

                        var validAudiences = new List<string>
                        {
                            AzureADHelper.App.AppConfig.ClientId,
                            $"api://{AzureADHelper.App.AppConfig.ClientId}"
                        };

                        foreach (var aud in audience)
                        {
                            if (validAudiences.Contains(aud))
                            {
                                return true;
                            }
                        }

                        throw new SecurityTokenInvalidIssuerException("Audience does not match any of the valid audiences provided for this application.");
                    }
                },
                new OpenIdConnectSecurityKeyProvider("https://login.microsoftonline.com/common/.well-known/openid-configuration")
            ),

            Provider = new OAuthBearerAuthenticationProvider
            {
                OnValidateIdentity = context =>
                {
                    // The work is synchronous; the completed task only satisfies the delegate's
                    // async signature.
                    AuthenticateAad(context);

                    return Task.FromResult(0);
                }
            },

            Realm = "MIMEREX REST API"
        };

        private static void AuthenticateAad(OAuthValidateIdentityContext context)
        {
            var identity = context.Ticket.Identity;
            string azureObjectId = identity?.Claims?.FirstOrDefault(x => x.Type == "http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value;

            // A token without an object id returns here: no "personId" claim is added and Rejected
            // is not called, so the ticket goes on as the handler left it.
            if (String.IsNullOrEmpty(azureObjectId))
            {
                return;
            }

            // determine token type (user or app type)
            bool isAppType = identity?.Claims?.FirstOrDefault(x => x.Type == "idtyp")?.Value == "app";

            // Both paths yield an iPersonId from tPerson; app accounts are tPerson rows flagged
            // App = 1.
            int? accountId = null;

            if (isAppType)
            {
                // the app account is looked up by the client id and tenant id in the access token.
                string clientId = GetClientIdFromToken(identity);
                // The tenant id may be null when the claim is absent; it is still passed on as
                // part of the lookup key.
                string tenantId = identity?.Claims?.FirstOrDefault(x => x.Type == "http://schemas.microsoft.com/identity/claims/tenantid")?.Value;

                accountId = GetAppAccountId(clientId, tenantId);
            }
            else
            {
                accountId = GetPersonByAzureObjectId(azureObjectId);
            }

            if (accountId.HasValue)
            {
                // Users and apps get the same claim name, so later code reads one claim either
                // way.
                context.Ticket.Identity.AddClaim(new Claim("personId", accountId.ToString()));
            }
            else
            {
                // Fails authentication when the object id, or the client and tenant pair, maps to
                // no account.
                context.Rejected();
            }
        }

        /// <summary>
        /// Reads the client id from the "appid" claim, or from the "azp" claim when "appid" is missing.
        /// </summary>
        private static string GetClientIdFromToken(ClaimsIdentity identity) =>
            identity?.Claims?.FirstOrDefault(x => x.Type == "appid")?.Value ??
            identity?.Claims?.FirstOrDefault(x => x.Type == "azp")?.Value;

        /// <summary>
        /// The map is shared through CacheUtil under "AppAccounts", and
        /// GetAppAccountByClientTenantId is its loader for a client and tenant pair.
        /// </summary>
        private static int? GetAppAccountId(string clientId, string tenantId)
        {
            string cache_key = "AppAccounts";

            var cachedMapping = CacheUtil.GetOrCreateCachedItem(cache_key, () =>
            {
                return new LazyLoadMap<ClientTenantIdIdentifier, int?>(key => GetAppAccountByClientTenantId(key));

            }, CacheExpirationMinutes, 0, false);

            // A new key object is built on each call; lookups still hit earlier entries because
            // ClientTenantIdIdentifier compares by value.
            return cachedMapping.GetOrCreateValue(
                new ClientTenantIdIdentifier
                {
                    ClientId = clientId,
                    TenantId = tenantId
                });
        }

        /// <summary>
        /// Same pattern as GetAppAccountId, keyed by the object id string under
        /// "PersonAzureObjectIds".
        /// </summary>
        private static int? GetPersonByAzureObjectId(string azureObjectId)
        {
            string cache_key = "PersonAzureObjectIds";

            var cachedMapping = CacheUtil.GetOrCreateCachedItem(cache_key, () =>
            {
                return new LazyLoadMap<string, int?>(objectId => GetPersonIdByAzureObjectId(objectId));

            }, CacheExpirationMinutes, 0, false);

            return cachedMapping.GetOrCreateValue(azureObjectId);
        }

        /// <summary>
        /// A null object id is passed as an empty string, the other two search arguments are null,
        /// and a missing person gives null.
        /// </summary>
        private static int? GetPersonIdByAzureObjectId(string azureObjectId) => Person.GetByAzureIdSidOrEmail(azureObjectId ?? "", null, null)?.iPersonId;

        private static int? GetAppAccountByClientTenantId(ClientTenantIdIdentifier idIdentifier)
        {
            using (var scope = MimerexContext.GetConnectionScope())
            {
                // Parameterized query that returns the first app account that is neither removed
                // nor disabled and has this exact client and tenant pair, or null when no row
                // matches.
                return scope
                    .Connection
                    .ExecuteScalar<int?>(
                        @"SELECT top 1 iPersonId FROM tPerson where App = 1 and dPersonRemoved is null and bPersonAccountDisabled = 0 and AadAppClientId = @clientId and AadAppTenantId = @tenantId",
                        new
                        {
                            clientId = idIdentifier.ClientId,
                            tenantId = idIdentifier.TenantId
                        });
            }
        }

        /// <summary>
        /// Key for the app-account map: two instances with equal ClientId and TenantId are equal
        /// and hash alike, so the map finds entries built by earlier requests.
        /// </summary>
        private class ClientTenantIdIdentifier
        {
            public string ClientId { get; set; }
            public string TenantId { get; set; }

            /// <summary>
            /// Uses ordinal, case-sensitive string comparison, and null equals null.
            /// </summary>
            public override bool Equals(object obj) => obj is ClientTenantIdIdentifier identifier &&
                ClientId == identifier.ClientId &&
                TenantId == identifier.TenantId;

            public override int GetHashCode()
            {
                int hashCode = -451906405;
                // EqualityComparer<string>.Default gives 0 for null, so a missing client or tenant
                // id does not throw.
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClientId);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TenantId);
                return hashCode;
            }
        }
    }
}
