/*
 * Builds a signed compact JWT used as the WAAM SSO state. The header and claims are serialized to
 * JSON, base64url-encoded and joined with a dot. That text is signed with RS256 by a Key Vault
 * key, and the signature is appended as the third segment. The Key Vault client is created on
 * first use and reused on later calls.
 */
using Azure.Identity;
using Azure.Security.KeyVault.Keys.Cryptography;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Mimerex.WebApp.Infrastructure.Auth.OriginWA;

/// <summary>
/// Vytváří signed JWT state pro WAAM SSO žádost.
/// Podepisuje origin privátním klíčem z Azure Key Vault.
///
/// Payload:
/// {
///   "iss": "mimerex-webapp-prod",   // OriginIdentifier
///   "aud": "waam",
///   "iat": <unix>,
///   "nbf": <unix>,
///   "exp": <unix + StateJwtLifetimeSeconds>,
///   "jti": "<uuid>",
///   "nonce": "<uuid>",
///   "returnUrl": "/Person/Detail/123",
///   "loginWaamUrl": "<url>"
/// }
///
/// Header: { "alg": "RS256", "typ": "JWT" }
/// </summary>
public sealed class StateJwtFactory
{
    private readonly OriginWAOptions _options;
    private CryptographyClient? _cryptoClient;

    public StateJwtFactory(IOptions<OriginWAOptions> options)
    {
        _options = options.Value;
    }

    public async Task<string> CreateAsync(string returnUrl, string loginWaamUrl, string originIdentifier, string? azureTenantId, CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;

        var header = Base64UrlEncode(
            JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string>
            {
                ["alg"] = "RS256",
                ["typ"] = "JWT"
            }));

        // iat and nbf are both now, and exp adds StateJwtLifetimeSeconds. For example, now 1000
        // with 300 seconds gives exp 1300. jti and nonce are fresh GUIDs in 32-digit form without
        // hyphens.
        var claims = new Dictionary<string, object?>
        {
            ["iss"] = originIdentifier,
            ["aud"] = "waam",
            ["iat"] = now.ToUnixTimeSeconds(),
            ["nbf"] = now.ToUnixTimeSeconds(),
            ["exp"] = now.AddSeconds(_options.StateJwtLifetimeSeconds).ToUnixTimeSeconds(),
            ["jti"] = Guid.NewGuid().ToString("N"),
            ["nonce"] = Guid.NewGuid().ToString("N"),
            ["returnUrl"] = returnUrl,
            ["loginWaamUrl"] = loginWaamUrl
        };

        // The tenantId claim appears only for a non-blank tenant, so verifiers must treat it as
        // optional.
        if (!string.IsNullOrWhiteSpace(azureTenantId))
        {
            claims["tenantId"] = azureTenantId;
        }

        var payloadEncoded = Base64UrlEncode(
            JsonSerializer.SerializeToUtf8Bytes(claims));

        // ASCII is enough here because both segments hold only base64url characters.
        var signingInput = Encoding.ASCII.GetBytes($"{header}.{payloadEncoded}");

        var cryptoClient = GetCryptographyClient();
        var signResult = await cryptoClient.SignDataAsync(
            SignatureAlgorithm.RS256,
            signingInput,
            cancellationToken);

        var signatureEncoded = Base64UrlEncode(signResult.Signature);

        return $"{header}.{payloadEncoded}.{signatureEncoded}";
    }

    private CryptographyClient GetCryptographyClient()
    {
        if (_cryptoClient is not null)
            return _cryptoClient;

        // The key URI drops one trailing slash from the vault URI and names the key without a
        // version.
        var keyUri = new Uri($"{_options.KeyVaultUri.TrimEnd('/')}/keys/{_options.OriginSigningKeyName}");
        // Interactive browser sign-in is excluded, so the credential must come from
        // non-interactive sources.
        var credential = new DefaultAzureCredential(includeInteractiveCredentials: false);
        _cryptoClient = new CryptographyClient(keyUri, credential);

        return _cryptoClient;
    }

    /// <summary>
    /// This is base64url as JWT uses it. Padding is dropped and "+" and "/" become "-" and "_", so
    /// "a+b/c=" becomes "a-b_c".
    /// </summary>
    private static string Base64UrlEncode(byte[] data)
        => Convert.ToBase64String(data)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
}
