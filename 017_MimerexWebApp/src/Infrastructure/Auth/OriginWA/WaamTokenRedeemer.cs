/*
 * Signs a user in from a WAAM hand-off by running fixed steps in order: check the one-time JWT,
 * post its redeem id to WAAM, validate the returned Entra ID token, then look up the person and
 * build a principal. Every failed step is logged and yields an all-null tuple, so callers see no
 * exceptions from these steps. A success returns a principal and return URL, an unknown user with
 * registration enabled returns only the id_token, and any other outcome returns nulls. The WAAM
 * key is built lazily once per instance, while Entra signing keys come from a shared cache.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common;
using Mimerex.API.Internal;
using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Infrastructure.Auth.OriginWA;

/// <summary>
/// Validates the one-time JWT issued by WAAM, redeems it against WAAM <c>/Auth/Redeem</c>,
/// validates the returned Entra ID id_token, and resolves the local person
/// by the Azure object ID.
/// </summary>
public sealed class WaamTokenRedeemer
{
	private readonly OriginWAOptions _options;
	private readonly IAuthenticationService _authenticationService;
	private readonly IPersonRepository _personRepository;
	private readonly HttpClient _httpClient;
	private readonly ILogger<WaamTokenRedeemer> _logger;
	/// <summary>
	/// Built on the first ValidateOneTimeJwt call and reused for this instance's lifetime, so a
	/// changed WaamPublicKeyPem takes effect only in a new instance.
	/// </summary>
	private RsaSecurityKey? _waamPublicKey;

	/// <summary>
	/// Tenant path segment used in the metadata URL when no tenant id is configured.
	/// </summary>
	private const string CommonTenant = "common";

	public WaamTokenRedeemer(
		IOptions<OriginWAOptions> options,
		IAuthenticationService authenticationService,
		IPersonRepository personRepository,
		HttpClient httpClient,
		ILogger<WaamTokenRedeemer> logger)
	{
		_options = options.Value;
		_authenticationService = authenticationService;
		_personRepository = personRepository;
		_httpClient = httpClient;
		_logger = logger;
	}

	/// <summary>
	/// Returns a <see cref="ClaimsPrincipal"/> and the return URL for the user WAAM authenticated.
	/// If no user matches and registration is allowed, only the pending id_token is returned.
	/// All values are <c>null</c> if validation fails or no single user matches.
	/// </summary>
	public async Task<(ClaimsPrincipal? Principal, string? ReturnUrl, string? PendingIdToken)> RedeemAsync(
		string oneTimeJwt, string originIdentifier, System.Threading.CancellationToken cancellationToken = default)
	{
		string redeemId;
		string returnUrl;

		// Step 1: verify the secret JWT
		try
		{
			(redeemId, returnUrl) = ValidateOneTimeJwt(oneTimeJwt, originIdentifier);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "One-time JWT validation failed: {Message}", ex.Message);
			return (null, null, null);
		}

		// Step 2: redeem with WAAM
		RedeemResponse redeem;
		try
		{
			var redeemUrl = _options.WaamBaseUrl.TrimEnd('/') + "/Auth/Redeem";
			// The anonymous object serializes as {"redeemId":"..."}, using the local variable's
			// name as the JSON property.
			var body = new StringContent(
				JsonSerializer.Serialize(new { redeemId }), Encoding.UTF8, "application/json");
			var response = await _httpClient.PostAsync(redeemUrl, body, cancellationToken);
			if (!response.IsSuccessStatusCode)
			{
				_logger.LogWarning("WAAM /Auth/Redeem returned {StatusCode} for redeemId {RedeemId}", response.StatusCode, redeemId);
				return (null, null, null);
			}

			var json = await response.Content.ReadAsStringAsync(cancellationToken);
			// The JsonPropertyName attributes are needed because System.Text.Json matches names
			// case-sensitively by default. A JSON body of "null" still deserializes to null, which
			// the next check catches despite the "!".
			redeem = JsonSerializer.Deserialize<RedeemResponse>(json)!;
			if (redeem == null || string.IsNullOrWhiteSpace(redeem.IdToken))
			{
				_logger.LogWarning("WAAM /Auth/Redeem returned empty payload for redeemId {RedeemId}", redeemId);
				return (null, null, null);
			}
		}
		catch (Exception ex)
		{
			// Network errors, malformed JSON and cancellation all land here, so a cancelled
			// request is logged and returns nulls instead of throwing.
			_logger.LogError(ex, "WAAM /Auth/Redeem call failed: {Message}", ex.Message);
			return (null, null, null);
		}

		// Step 3: validate Entra ID id_token (signature + tenant allowlist + audience)
		JwtSecurityToken idToken;
		try
		{
			idToken = ValidateEntraIdToken(redeem.IdToken);
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Entra ID id_token validation failed: {Message}", ex.Message);
			return (null, null, null);
		}

		// Step 4: read OID, falling back to sub
		var azureObjectId = idToken.Claims.FirstOrDefault(c => c.Type == "oid")?.Value
			?? idToken.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;

		if (string.IsNullOrWhiteSpace(azureObjectId))
		{
			_logger.LogWarning("id_token contains no oid/sub claim.");
			return (null, null, null);
		}

		// Step 5: resolve the local person by the stable Azure object ID
		var persons = _personRepository.GetByAzureObjectId(azureObjectId).Where(p => _authenticationService.CheckPersonInteractiveLogin(p)).ToList();
		// People failing the interactive-login check are filtered out first, so they count as no
		// match. With registration enabled, that case returns only the id_token so the caller can
		// register the user.
		if (!persons.Any() && DbProperty.AllowRegistration > 0)
		{
			return (null, null, redeem.IdToken);
		}

		// Zero matches with registration off, or more than one match, both refuse the sign-in.
		if (persons.Count != 1)
		{
			_logger.LogWarning("Expected exactly one person for Azure OID {AzureObjectId}, found {Count}.",azureObjectId, persons.Count());
			return (null, null, null);
		}

		var person = persons.First();

		//Step 5.5: Save broker token for SD and chat app
		if (!string.IsNullOrWhiteSpace(redeem.RefreshToken) || !string.IsNullOrWhiteSpace(redeem.AccessToken))
		{
			try
			{
				var scope = "openid profile offline_access";
				// Null tokens are stored as empty strings, and an ExpiresIn of 0 or less is
				// replaced with 3600. A storage failure is logged but does not stop the sign-in.
				UserToken.StoreBrokeredTokens(
					person.iPersonId,
					scope,
					redeem.AccessToken ?? string.Empty,
					redeem.RefreshToken ?? string.Empty,
					redeem.ExpiresIn > 0 ? redeem.ExpiresIn : 3600);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to persist broker tokens for person {PersonId}: {Message}", person.iPersonId, ex.Message);
			}
		}

		// Step 6: build the principal
		var timeoutDate = DbProperty.AutoLogoutMinutes > 0 && DbProperty.AutoLogoutMinutes < 5256001
			? TimeSpan.FromMinutes(DbProperty.AutoLogoutMinutes)
			: TimeSpan.FromDays(1);
		// AutoLogoutMinutes is used only from 1 to 5256000; for example, 30 expires the principal
		// 30 minutes from now, while 0 or larger values fall back to one day.
		var principal = _authenticationService.CreatePrincipal(
			person,
			DateTime.UtcNow.Add(timeoutDate),
			IAuthenticationService.AuthenticationType.EntraId);

		// The return URL comes from the one-time JWT, or is "~/" when the token has none.
		return (principal, returnUrl, null);
	}

	#region Private helpers

	/// <summary>
	/// Builds an <see cref="RsaSecurityKey"/> from the WAAM RSA public key. Accepts
	/// either a PEM block or a bare Base64-encoded SubjectPublicKeyInfo (DER) blob.
	/// </summary>
	private static RsaSecurityKey BuildWaamPublicKey(string pemPublicKey)
	{
		RSA rsa = RSA.Create();
		var pem = pemPublicKey.Trim();
		// A leading "-----" marks a PEM header; anything else is treated as bare Base64 DER and
		// throws FormatException if it is not valid Base64.
		if (pem.StartsWith("-----"))
		{
			rsa.ImportFromPem(pem.AsSpan());
		}
		else
		{
			var derBytes = Convert.FromBase64String(pem);
			rsa.ImportSubjectPublicKeyInfo(derBytes, out _);
		}

		// Only the public parameters are exported into the key, and the RSA instance itself is not
		// kept.
		return new RsaSecurityKey(rsa.ExportParameters(false));
	}

	private (string redeemId, string returnUrl) ValidateOneTimeJwt(string jwt, string originIdentifier)
	{
		var handler = new JwtSecurityTokenHandler();
		// Clearing the map keeps claim types exactly as in the token, so the "redeemId" and
		// "returnUrl" lookups below find them unchanged.
		handler.InboundClaimTypeMap.Clear();

		var key = _waamPublicKey ??= BuildWaamPublicKey(_options.WaamPublicKeyPem);

		// The audience must equal the caller's originIdentifier. A token without an expiry is
		// rejected, and expiry is allowed 30 seconds of clock skew.
		var parameters = new TokenValidationParameters
		{
			ValidateIssuerSigningKey = true,
			IssuerSigningKey = key,
			ValidateIssuer = true,
			ValidIssuer = _options.WaamIssuer,
			ValidateAudience = true,
			ValidAudience = originIdentifier,
			ValidateLifetime = true,
			ClockSkew = TimeSpan.FromSeconds(30),
			RequireExpirationTime = true
		};

		// Throws SecurityTokenException on signature/issuer/audience/expiry failure
		handler.ValidateToken(jwt, parameters, out var validatedSecurityToken);
		var validated = (JwtSecurityToken)validatedSecurityToken;

		// redeemId falls back to the token's subject, and only if both are blank is the token
		// rejected below.
		var redeemId = validated.Claims.FirstOrDefault(c => c.Type == "redeemId")?.Value ?? validated.Subject;
		// Falls back to "~/" when the token carries no returnUrl claim.
		var returnUrl = validated.Claims.FirstOrDefault(c => c.Type == "returnUrl")?.Value ?? "~/";

		if (string.IsNullOrWhiteSpace(redeemId))
		{
			throw new SecurityTokenException("One-time JWT is missing the redeemId claim.");
		}

		return (redeemId, returnUrl);
	}

	/// <summary>
	/// Validates the Entra ID id_token returned by WAAM.
	/// </summary>
	private static JwtSecurityToken ValidateEntraIdToken(string idToken)
	{
		var tokenHandler = new JwtSecurityTokenHandler();
		// This rejects strings that are not JWTs with a clear message before validation is
		// attempted.
		if (!tokenHandler.CanReadToken(idToken))
		{
			throw new SecurityTokenException("WAAM returned an unreadable id_token.");
		}

		// The signing keys are cached for one day under a key shared across instances, and the
		// audience must be this application's Azure AD client id.
		var validationParameters = new TokenValidationParameters
		{
			ValidateIssuerSigningKey = true,
			IssuerSigningKeys = CacheUtil.GetOrCreateCachedItem(
				"AADSigningKeys",
				GetEntraSigningKeys,
				TimeSpan.FromDays(1),
				CacheUtil.SpecialCacheFlags.SharedAcrossInstances),
			ValidateIssuer = true,
			IssuerValidator = ValidateEntraIdTokenIssuer,
			ValidateAudience = true,
			ValidAudience = AzureADHelper.GetClientId(),
			ValidateLifetime = true,
			ClockSkew = TimeSpan.FromSeconds(30),
			RequireExpirationTime = true
		};

		tokenHandler.ValidateToken(idToken, validationParameters, out var validated);
		return (JwtSecurityToken)validated;
	}

	private static string ValidateEntraIdTokenIssuer(string issuer, SecurityToken token, TokenValidationParameters validationParameters)
	{
		// When no tenants are registered, the issuer check passes for any issuer; otherwise the
		// issuer must match a registered tenant or validation throws.
		var knownIssuers = MSEntraTenant.GetAll();
		if (!knownIssuers.Any())
		{
			return issuer;
		}

		if (EntraIdAuthenticationEventsMimerex.ValidateIssuer(issuer, knownIssuers))
		{
			return issuer;
		}

		throw new SecurityTokenInvalidIssuerException($"Issuer {issuer} is not a registered Entra ID tenant.");
	}

	private static ICollection<SecurityKey> GetEntraSigningKeys()
	{
		// Without a configured tenant id, the metadata comes from the "common" endpoint.
		var tenant = AzureADHelper.GetTenantId() ?? CommonTenant;
		var configManager = new ConfigurationManager<OpenIdConnectConfiguration>(
			$"https://login.microsoftonline.com/{tenant}/v2.0/.well-known/openid-configuration",
			new OpenIdConnectConfigurationRetriever());
		// This runs only on a cache miss and waits synchronously for the OpenID metadata document.
		var config = configManager.GetConfigurationAsync().Result;
		return config.SigningKeys;
	}

	#endregion

	/// <summary>
	/// The shape of WAAM's /Auth/Redeem JSON reply; IdToken defaults to empty, so a reply without
	/// it fails the blank check in RedeemAsync.
	/// </summary>
	private sealed class RedeemResponse
	{
		[JsonPropertyName("idToken")]
		public string IdToken { get; set; } = string.Empty;
		[JsonPropertyName("accessToken")]
		public string AccessToken { get; set; }
		[JsonPropertyName("refreshToken")]
		public string RefreshToken { get; set; }
		[JsonPropertyName("tenantId")]
		public string TenantId { get; set; }
		[JsonPropertyName("expiresIn")]
		public int ExpiresIn { get; set; }
	}
}
