/*
 * Static facade over IUserTokenService: each method forwards its arguments through ActionInvoker
 * and returns the service's result. It covers redeeming an authorization code, fetching a token
 * for a person and scope, listing Azure tenants, and storing tokens obtained elsewhere.
 */
using System.Collections.Generic;

using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public static class UserToken
{
    /// <summary>
    /// Both personId and scope default to null and are forwarded as is, along with the redirect URI
    /// used for the original request.
    /// </summary>
    public static string RedeemAuthorizationCode(string tenantId, string authorizationCode, string originalRedirectUri, int? personId = null, string scope = null)
    {
        return ActionInvoker<IUserTokenService>.InvokeAction(s => s.RedeemAuthorizationCode(tenantId, authorizationCode, originalRedirectUri, personId, scope));
    }

    public static string GetToken(int personId, string scope)
    {
        return ActionInvoker<IUserTokenService>.InvokeAction(s => s.GetToken(personId, scope));
    }

    /// <summary>
    /// When no token is given, null is forwarded, and the service decides how to proceed.
    /// </summary>
    public static IEnumerable<string> GetAllAzureTenantsForUser(string token = null)
    {
        return ActionInvoker<IUserTokenService>.InvokeAction(s => s.GetAllAzureTenantsForUser(token));
    }

    public static IEnumerable<AzureAdTenant> GetUsableTenantsForUser()
    {
        return ActionInvoker<IUserTokenService>.InvokeAction(s => s.GetUsableTenantsForUser());
    }   

    /// <summary>
    /// The expiry is passed in seconds, exactly as received, next to the access and refresh tokens.
    /// </summary>
    public static void StoreBrokeredTokens(int personId, string scope, string accessToken, string refreshToken, int expiresInSeconds)
    {
        ActionInvoker<IUserTokenService>.InvokeAction(s => s.StoreBrokeredTokens(personId, scope, accessToken, refreshToken, expiresInSeconds));
    }
}
