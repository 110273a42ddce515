/*
 * Kiota access token provider that returns the single token given at construction for every
 * request, whatever the URI.
 */
using Microsoft.Kiota.Abstractions.Authentication;


namespace Mimerex.RestApi.Infrastructure.Auth
{
    public class TokenProvider : IAccessTokenProvider
    {
        private readonly string token;
        public TokenProvider(string token)
        {
            this.token = token;
            // With no host list, Kiota's validator places no restriction on hosts, so the token is
            // offered for every URI.
            AllowedHostsValidator = new AllowedHostsValidator(null);
        }
        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(token);
        }

        public AllowedHostsValidator AllowedHostsValidator { get; }
    }
}
