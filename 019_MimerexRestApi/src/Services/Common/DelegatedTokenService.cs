/*
 * Trades the bearer token of the current HTTP request for an access token for another scope. It
 * uses the MSAL on-behalf-of flow with the default confidential client app.
 */
using Mimerex.API.Context;
using Mimerex.RestApi.Infrastructure.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Identity.Client;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Mimerex.RestApi.Services.Common.Interfaces;

namespace Mimerex.RestApi.Services.Common
{
    public class DelegatedTokenService : BaseService, IDelegatedTokenService
    {
        private const string BearerPrefix = "Bearer ";

        public async Task<string> GetDelegatedTokenAsync(string scope)
        {
            HttpRequest currentRequest = new HttpContextAccessor().HttpContext?.Request;
            string authorizationHeader = currentRequest?.Headers["Authorization"].FirstOrDefault();

            // The prefix match is case-sensitive, so a header of 'bearer abc', or a request with
            // no header, yields null. A header of 'Bearer abc' yields the assertion 'abc'.
            if (string.IsNullOrEmpty(authorizationHeader) || !authorizationHeader.StartsWith(BearerPrefix))
            {
                return null;
            }

            string assertion = authorizationHeader.Substring(BearerPrefix.Length);

            IConfidentialClientApplication cca = AzureADHelper.GetApp(IWebServiceAuthenticationProvider.ApplicationType.Default);
            // MSAL errors are not caught here and reach the caller.
            AuthenticationResult result = await cca.AcquireTokenOnBehalfOf(new[] { scope }, new UserAssertion(assertion))
                .ExecuteAsync();

            return result.AccessToken;
        }
    }
}
