using Microsoft.Identity.Abstractions;
using Microsoft.Identity.Web;
using RestSharp;
using RestSharp.Authenticators;

namespace Mimerex.Snmp.Scanner.Infrastructure
{
    /// <summary>
    /// Adds an MS Entra bearer token to each REST API request. The token is the application's own
    /// (client credentials from the "AzureAd" section, read by the token acquirer Program builds)
    /// for the REST API's application.
    /// </summary>
    public class AadAuthenticator : IAuthenticator
    {
        private readonly string scope;

        /// <param name="restApiClientId">Client id of the REST API's MS Entra application.</param>
        public AadAuthenticator(string restApiClientId)
        {
            scope = $"api://{restApiClientId}/.default";
        }

        public async ValueTask Authenticate(IRestClient client, RestRequest request, CancellationToken cancellationToken)
        {
            var headerProvider = TokenAcquirerFactory.GetDefaultInstance("AzureAd").ServiceProvider!.GetRequiredService<IAuthorizationHeaderProvider>();
            // The header value is "Bearer <token>"; the token acquirer caches tokens until they
            // expire.
            var authorizationHeader = await headerProvider.CreateAuthorizationHeaderForAppAsync(scope, cancellationToken: cancellationToken);
            request.AddOrUpdateHeader(KnownHeaders.Authorization, authorizationHeader);
        }
    }
}
