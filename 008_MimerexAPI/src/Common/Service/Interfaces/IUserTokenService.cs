/*
 * Manages per-user tokens. It lists the Azure tenants available to a user, optionally from a given
 * token, and gets a token for a person and scope. It redeems an authorization code for a tenant
 * and redirect URI, and stores brokered access and refresh tokens with their lifetime in seconds.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Context;
using Microsoft.Graph;
using System.Net.Http;

namespace Mimerex.API.Common.Service.Interfaces;

internal interface IUserTokenService
{
    IEnumerable<string> GetAllAzureTenantsForUser(string token = null);
    string GetToken(int personId, string scope);
    IEnumerable<AzureAdTenant> GetUsableTenantsForUser();
    string RedeemAuthorizationCode(
        string tenantId,
        string authorizationCode,
        string originalRedirectUri,
        int? personId = null,
        string scope = null
    );
    void StoreBrokeredTokens(int personId, string scope, string accessToken, string refreshToken, int expiresInSeconds);
}
