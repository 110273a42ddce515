/*
 * Supplies a Kiota client with a fixed access token given at construction, and returns it for
 * every URI regardless of the authentication context or cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Mimerex.WebApp.Infrastructure
{
    public class TokenProvider : IAccessTokenProvider
    {
        private readonly string token;

        public TokenProvider(string token)
        {
            this.token = token;
        }

        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(token);
        }

        public AllowedHostsValidator AllowedHostsValidator { get; }
    }
}
