/*
 * Authenticates SCIM callers by treating the Authorization header value, minus "Bearer ", as a
 * shared secret. The secret is hashed with SHA-256, and the tenant id stored for that hash is
 * looked up. On a match, the handler adds three claims to the current identity: the system
 * person's personId, Scim=true and tenantId. The Scim claim is the one the SCIM policy requires.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using Mimerex.API.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Mimerex.RestApi.Infrastructure.Auth
{
    public class ScimAuth : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly ITenantRepository tenantRepository;

        public ScimAuth(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ITenantRepository tenantRepository) : base(options, logger, encoder)
        {
            this.tenantRepository = tenantRepository;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var identity = Context.User?.Identity;
            StringValues headers = Context.Request.Headers.Authorization;

            if (headers.Any())
            {
                // Only the first header value is used. "Bearer " is removed case-sensitively
                // wherever it appears.
                var secret = headers.First().Replace("Bearer ", "");
                var tenantId = await GetTenantIdBySecret(secret);
                // Fails both when no tenant matches the hash and when there is no current identity
                // to attach claims to.
                if (identity == null || !tenantId.HasValue)
                {
                    Context.Response.StatusCode = 401;
                    return AuthenticateResult.Fail("SCIM authentication failed");
                }
                else
                {
                    ((ClaimsIdentity)identity).AddClaim(new Claim("personId", Person.GetSystem().iPersonId.ToString()));
                    ((ClaimsIdentity)identity).AddClaim(new Claim("Scim", "true"));
                    ((ClaimsIdentity)identity).AddClaim(new Claim("tenantId", tenantId.ToString()));
                    return AuthenticateResult.Success(new AuthenticationTicket(Context.User, this.Scheme.Name));
                }
            }
            else
            {
                // A missing header sets 401 on the response but returns NoResult rather than a
                // failure.
                Context.Response.StatusCode = 401;
                return AuthenticateResult.NoResult();
            }
        }

        private string ComputeSha256Hash(string rawData)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // computehash
                byte[] bytes = sha256Hash.ComputeHash(Encoding.Unicode.GetBytes(rawData));

                var builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Two lowercase hex digits per byte give a 64-character string for the 32-byte
                    // digest.
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
        private async Task<int?> GetTenantIdBySecret(string secret)
        {
            var hash = ComputeSha256Hash(secret);
            var result = await tenantRepository.GetTenantIdBySecret(hash);
            return result;
        }
    }
}
