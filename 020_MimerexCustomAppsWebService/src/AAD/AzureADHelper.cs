/*
 * Authenticates incoming requests by validating an Entra ID bearer token and mapping it to a
 * person id, and builds cached MSAL confidential clients that fetch tokens for outgoing calls.
 * Inbound, AuthenticateRequestWithAAD reads the Authorization header, GetPersonFromToken validates
 * the token and checks the tenant table, then resolves an app account or a user and falls back to
 * the guest account; the id is stored in HttpContext.Items. Outbound, GetAuthorizationHeaderValue
 * gets a client from GetApp, which caches one client per application type and tenant and builds it
 * through CreateApp from the matching provider's AadSetting. Configuration and HttpContext access
 * are resolved from the DI container when used.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.CustomApps.WebService.Exceptions;
using Mimerex.CustomApps.WebService.Infrastructure;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.Data;
using System.Security.Claims;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;

namespace Mimerex.CustomApps.WebService.AAD;

// https://docs.microsoft.com/en-us/azure/active-directory/develop/access-tokens
public class AzureADHelper
{
    /// <summary>
    /// Cache key for the default provider's tenant lookup; it differs from the key AADConfig uses,
    /// so the two tenant values are cached independently.
    /// </summary>
    private const string TenantIdCacheId = "TenantIdCache";
    private static Lazy<IConfiguration> _configuration => new(() => DIContainerAccessor.Get<IConfiguration>());
    private static Lazy<IHttpContextAccessor> _httpContextAccessor => new(() => DIContainerAccessor.Get<IHttpContextAccessor>());
    /// <summary>
    /// One provider per ApplicationType. The named ones first read '&lt;name&gt;_AAD_ApplicationId'
    /// and '&lt;name&gt;_AAD_ApplicationSecret' and fall back to the default values when those are
    /// blank.
    /// </summary>
    private static readonly AadDefaultConfigurationProvider defaultConfigurationProvider = new();
    private static readonly AadConfigurationProviderWithFallback teamsNotificationProvider = new("TeamsNotify");
    private static readonly AadConfigurationProviderWithFallback userPortraitSyncProvider = new("UserPortrait");
    private static readonly AadConfigurationProviderWithFallback userPresenceProvider = new("UserPresence");
    private static readonly AadConfigurationProviderWithFallback knowledgeBaseSharePointProvider = new("KnowledgeBaseSharePoint");
    private static IConfiguration Configuration => _configuration.Value;
    private static IHttpContextAccessor HttpContextAccessor => _httpContextAccessor.Value;

    /// <summary>
    /// Returns null only when the validated token carries no object id. Every other path either
    /// throws or yields a person, with the guest account as the last resort.
    /// </summary>
    public static int? GetPersonFromToken(string aadToken)
    {
        ClaimsPrincipal claims = null;
        claims = ValidateToken(aadToken);
        
        // Both the long URI claim type and the short form are tried, so the lookup works whichever
        // claim naming the identity carries.
        var azureObjectId = GetClaim(claims,
            @"http://schemas.microsoft.com/identity/claims/objectidentifier",
            "oid");
        var tenantId = GetClaim(claims, @"http://schemas.microsoft.com/identity/claims/tenantid", "tid");
        
        // When using Microsoft Entra ID to login, it is possible to use a client credentials flow that does not involve signing in any user.
        // The JWT token received from that flow is marked with "idtyp" claim that has "app" value.
        // Also the appid, which is the Client ID defined within your specific Azure app registration is stored on "appid" claim.
        bool isAppLogin = GetClaim(claims, "idtyp") == "app";

        // Runs after the signature and issuer checks. A token without a tid claim arrives here as
        // an empty string and is rejected unless the tenant table holds a matching row.
        if (!TenantExists(tenantId))
        {
            throw new InvalidAADConfigurationException($"Unknown tenant ID '{tenantId}'");
        }

        if (string.IsNullOrEmpty(azureObjectId)) return null;
        
        int? personId;

        if (isAppLogin)
        {
            var clientIdInToken = GetClaim(claims, "appid", "azp");
            // App tokens map to a service account keyed by client id and tenant. The client id
            // comes from appid, else azp, and the result is cached through GetAppAccountId.
            personId = GetAppAccountId(clientIdInToken, tenantId);
        }
        else
        {
            personId = GetPersonByAzureId(azureObjectId);
        }

        // if we cannot find a record with the AAD object id, use the guest account
        personId ??= Person.GetGuest().iPersonId;

        return personId;
    }

    /// <summary>
    /// Throws when either id is missing. Otherwise it returns the principal only if the signature
    /// matches a cached signing key, the audience equals the client id, and the issuer is an
    /// accepted form for a registered tenant.
    /// </summary>
    private static ClaimsPrincipal ValidateToken(string aadToken)
    {
        if (string.IsNullOrEmpty(AADConfig.ClientId) || string.IsNullOrEmpty(AADConfig.TenantId))
        {
            throw new InvalidAADConfigurationException("Invalid application (client) or directory (tenant) ID.");
        }

        // Signing keys come from the discovery document of AADConfig.TenantId and are cached for
        // one day with the DoNotRemove flag.
        var signingKeys = CacheUtil.GetOrCreateCachedItem("AADSigningKeys", GetAzureSigningKeys, TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.DoNotRemove);

        var validationParameters = new TokenValidationParameters
        {
            ValidAudiences = [AADConfig.ClientId],
            IssuerValidator = (issuer, _, _) =>
            {
                //
                // may be needed when using v1 instead of v2
                // https://github.com/Azure-Samples/ms-identity-aspnetcore-webapi-tutorial/issues/68
                //
                var tenants = MSEntraTenant.GetAll();
                // The issuer is matched by exact string comparison against five endpoint forms per
                // registered tenant, covering v1 and v2 tokens. The first match is returned as the
                // validated issuer; no match throws.
                foreach (var tenant in tenants)
                {
                    var tenantId = tenant.AzureTenantId;
                    var validIssuers = new List<string>
                    {
                        $"https://login.microsoftonline.com/{tenantId}/",
                        $"https://login.microsoftonline.com/{tenantId}/v2.0",
                        $"https://login.windows.net/{tenantId}/",
                        $"https://login.microsoft.com/{tenantId}/",
                        $"https://sts.windows.net/{tenantId}/"
                    };
                    if (validIssuers.Contains(issuer))
                    {
                        return issuer;
                    }
                }
                throw new SecurityTokenInvalidIssuerException("Issuer does not match any of the valid issuers provided for this application.");
            },
            // Each token has a public key that should correspond to one of the keys provided
            // by the identity provider (MSIdentity in this case).
            // Will be loaded from metadata HTTP request.
            IssuerSigningKeys = signingKeys
        };

        var handler = new JsonWebTokenHandler();
        // Blocks on the async validation. The result object reports failure instead of throwing,
        // which is why IsValid is checked next.
        var validation = handler.ValidateTokenAsync(aadToken, validationParameters)
            .GetAwaiter().GetResult();
        if (!validation.IsValid)
        {
            // The handler's own exception is rethrown when it has one, so the specific reason
            // reaches AuthenticateRequestWithAAD, which wraps it in an AuthException.
            throw validation.Exception ?? new SecurityTokenValidationException("Token validation failed.");
        }
        var claims = new ClaimsPrincipal(validation.ClaimsIdentity);
        return claims;
    }

    /// <summary>
    /// Returns the first claim of claimType, or of fallbackClaimType if the first is missing or
    /// empty. It never returns null, so callers compare against empty strings. For example, an
    /// identity holding only 'oid' still yields the object id when asked for the URI type with
    /// 'oid' as fallback.
    /// </summary>
    private static string GetClaim(ClaimsPrincipal claims, string claimType, string fallbackClaimType = null)
    {
        if (claims?.Claims == null) return string.Empty;
        var claimedValue = claims.Claims.FirstOrDefault(c => c.Type == claimType)?.Value;
        if (string.IsNullOrEmpty(claimedValue) && fallbackClaimType != null)
        {
            claimedValue = claims.Claims.FirstOrDefault(c => c.Type == fallbackClaimType)?.Value;
        }

        return claimedValue ?? String.Empty;
    }

    /// <summary>
    /// Fetches the OpenID configuration of the configured tenant synchronously and returns its
    /// signing keys. A failure here surfaces through ValidateToken and ends up as an AuthException.
    /// </summary>
    private static ICollection<SecurityKey> GetAzureSigningKeys()
    {
        var discoveryUrl =
            $"https://login.microsoftonline.com/{AADConfig.TenantId}/v2.0/.well-known/openid-configuration";
        
        var configManager =
            new ConfigurationManager<OpenIdConnectConfiguration>(discoveryUrl, new OpenIdConnectConfigurationRetriever());
        OpenIdConnectConfiguration openIdConfig = configManager.GetConfigurationAsync().Result;
        return openIdConfig.SigningKeys;
    }

    /// <summary>
    /// Only active users match: not removed, not disabled and not hidden. The 'as int?' turns both
    /// a missing row and a null column into null, which GetPersonFromToken replaces with the guest
    /// id.
    /// </summary>
    private static int? GetPersonByAzureId(string azureObjectId)
    {
        using var s = MimerexContext.GetConnectionScope();
        using var cmd = new SqlCommand("select iPersonId from tPerson where AzureAdObjectId=@azureObjectId and dPersonRemoved IS NULL and bPersonAccountDisabled = 0 and bHidden = 0", s.LegacyConnection, s.LegacyTransaction);
        cmd.Parameters.Add("@azureObjectId", SqlDbType.NVarChar).Value = azureObjectId;
        return cmd.ExecuteScalar() as int?;
    }

    private static int? GetAppAccountId(string clientId, string tenantId)
    {
        // The cache key combines client id and tenant id, so the same app registration in two
        // tenants resolves separately.
        return CacheUtil.GetOrCreateCachedItem($"AppAccounts_{clientId}_{tenantId}", () => GetAppAccountByClientTenantId(clientId, tenantId), 5);
    }

    /// <summary>
    /// Takes the first non-removed, enabled app account (App = 1) for the client and tenant pair.
    /// When no row exists, ExecuteScalar returns null and so does this method.
    /// </summary>
    private static int? GetAppAccountByClientTenantId(string clientId, string tenantId)
    {
        using var s = MimerexContext.GetConnectionScope();
        using var cmd = new SqlCommand("SELECT top 1 iPersonId FROM tPerson where App = 1 and dPersonRemoved is null and bPersonAccountDisabled = 0 and AadAppClientId = @clientId and AadAppTenantId = @tenantId", s.LegacyConnection, s.LegacyTransaction);
        cmd.Parameters.Add("@tenantId", SqlDbType.NVarChar).Value = tenantId;
        cmd.Parameters.Add("@clientId", SqlDbType.NVarChar).Value = clientId;
        return (int?)cmd.ExecuteScalar();
    }

    /// <summary>
    /// True only when a row exists. The query selects the constant 1, and an empty result gives
    /// null, which compares unequal to 1.
    /// </summary>
    private static bool TenantExists(string tenantId)
    {
        using var s = MimerexContext.GetConnectionScope();
        using var cmd = new SqlCommand("select 1 from AzureAdTenant where AzureTenantId=@tenantId", s.LegacyConnection, s.LegacyTransaction);
        cmd.Parameters.Add("@tenantId", SqlDbType.NVarChar).Value = tenantId;
        var result = (int?)cmd.ExecuteScalar();
        return result == 1;
    }

    /// <summary>
    /// Skips all checks when AADConfig reports authentication disabled. A missing context or header
    /// throws an AuthException directly. Any failure inside GetPersonFromToken is wrapped as an
    /// invalid-token AuthException, with the cause kept as the inner exception.
    /// </summary>
    public static void AuthenticateRequestWithAAD()
    {
        // AAD Auth is disabled, no need for checking
        if (!AADConfig.AADAuthEnabled) return;

        var context = HttpContextAccessor.HttpContext ?? throw new AuthException("HttpContext is not available.");
        var token = GetTokenFromRequest(context);
        int? personId;
        try
        {
            personId = AzureADHelper.GetPersonFromToken(token);
        }
        catch (Exception ex)
        {
            throw new AuthException("Invalid Microsoft Entra token.", ex);
        }

        // GetPersonFromToken already substitutes the guest account, so this fires only for a token
        // without an object id.
        if (personId is null)
        {
            throw new AuthException("Valid Microsoft Entra token, but user not found.");
        }
        // An id already in Items is kept, so if this runs more than once per request the first
        // resolved person stays.
        if (!context.Items.ContainsKey("personId"))
        {
            context.Items.Add("personId", personId);
        }
    }

    /// <summary>
    /// Only the first Authorization value is read. It must begin with 'Bearer ', in that casing and
    /// with the space, and the token is the header with that text removed.
    /// </summary>
    private static string GetTokenFromRequest(HttpContext context)
    {
        // Get authorization bearer token
        var authHeader = context.Request.Headers.Authorization.FirstOrDefault() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(authHeader) || !authHeader.StartsWith("Bearer "))
        {
            throw new AuthException("Missing or malformed authorization header.");
        }
        return authHeader.Replace("Bearer ", "");
    }

    /// <summary>
    /// Holds a client id and tenant id pair. Equals and GetHashCode both use the two strings, so
    /// equal pairs match as dictionary or set keys.
    /// </summary>
    private class ClientTenantIdIdentifier
    {
        public string ClientId { get; set; } = string.Empty;
        public string TenantId { get; set; } = string.Empty;

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            return obj is ClientTenantIdIdentifier identifier && ClientId == identifier.ClientId && TenantId == identifier.TenantId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ClientId, TenantId);
        }
    }

    /// <summary>
    /// Builds the cache key from the enum name and the tenant. For example, Default with a null
    /// tenant gives 'AzureAdApp_Default_tenantId_', so a null tenant and an explicit tenant id are
    /// cached as separate clients.
    /// </summary>
    private static string CreateClientCacheId(ApplicationType applicationType, string tenantId)
    {
        return $"AzureAdApp_{Enum.GetName(typeof(ApplicationType), applicationType)}_tenantId_{tenantId}";
    }
    /// <summary>
    /// Requires a client id in the database property. The client is cached for one day per
    /// application type and tenant. If the cached client lacks a secret or client id, its entry is
    /// dropped so the next call rebuilds it, but this call still returns that client.
    /// </summary>
    public static IConfidentialClientApplication GetApp(ApplicationType applicationType = ApplicationType.Default, string tenantId = null)
    {
        if (!ShouldUseAADLogin)
        {
            throw new InvalidOperationException("Microsoft Entra ID is not configured.");
        }

        var app = CacheUtil.GetOrCreateCachedItem(CreateClientCacheId(applicationType, tenantId), () => CreateApp(applicationType, tenantId), TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.DoNotRemove);
        // Invalid configuration, clear it from cache so it will be auto-generated again
        if (string.IsNullOrEmpty(app.AppConfig.ClientSecret) || string.IsNullOrEmpty(app.AppConfig.ClientId))
        {
            RemoveAppCache(applicationType, tenantId);
        }
        return app;
    }

    private static void RemoveAppCache(ApplicationType applicationType, string tenantId)
    {
        CacheUtil.RemoveItem(CreateClientCacheId(applicationType, tenantId));
    }

    /// <summary>
    /// Depends only on the database client id, unlike AADConfig.AADAuthEnabled, which also needs a
    /// tenant id.
    /// </summary>
    public static bool ShouldUseAADLogin => !string.IsNullOrWhiteSpace(GetClientId());

    /// <summary>
    /// Returns an empty string when no client id is set. Otherwise it returns a header value that
    /// MSAL builds from a client credentials token.
    /// </summary>
    public static string GetAuthorizationHeaderValue(string scope, ApplicationType applicationType, string tenantId = null)
    {
        if (!ShouldUseAADLogin)
        {
            return string.Empty; // empty header
        }

        var app = GetApp(applicationType, tenantId);

        try
        {
            // A blank scope defaults to the app's own resource; for example, client id X gives
            // 'X/.default'.
            scope = string.IsNullOrEmpty(scope)
                ? $"{app.AppConfig.ClientId}/.default"
                : scope;
            // .Result wraps failures in an AggregateException. That is why the filter below
            // accepts an MsalClientException either directly or as the inner exception.
            var authenticationResult = app.AcquireTokenForClient(new[] { scope }).ExecuteAsync().Result;
            var authHeader = authenticationResult.CreateAuthorizationHeader();

            return authHeader;
        }
        catch (Exception ex) when (ex is MsalClientException || (ex is AggregateException aggregate && aggregate.InnerException is MsalClientException))
        {
            // remove the application credentials from cache, this can occur only if the configuration changed
            RemoveAppCache(applicationType, tenantId);
            throw;
        }
    }

    /// <summary>
    /// Returns a new adapter on each call; it holds no state and forwards to the static members of
    /// this class.
    /// </summary>
    public static IWebServiceAuthenticationProvider GetApiAuthProvider() => new AzureAuthProvider();
    
    private static string GetClientId()
    {
        return DbProperty.AzureApplicationId;
    }

    /// <summary>
    /// Uses AAD_RedirectUrl or a default login path. A value starting with '~/' is resolved against
    /// WebAppUrl, with a slash added if needed; for example, base '.../app' and
    /// '~/Account/LoginMicrosoftEndpoint' give '.../app/Account/LoginMicrosoftEndpoint'. Other
    /// values are returned as configured.
    /// </summary>
    private static string GetRedirectUri()
    {
        var redirectUri = Configuration[ConfigurationNames.RedirectUrl] ?? string.Empty;
        if (string.IsNullOrEmpty(redirectUri))
        {
            redirectUri = "~/Account/LoginMicrosoftEndpoint";
        }
        if (redirectUri.StartsWith("~/"))
        {
            var baseUri = DbProperty.WebAppUrl;
            if (!baseUri.EndsWith("/"))
            {
                baseUri += "/";
            }
            redirectUri = baseUri + redirectUri[2..];
        }
        return redirectUri;
    }

    /// <summary>
    /// Maps each application type to its shared provider instance; an enum value without a case
    /// throws NotImplementedException.
    /// </summary>
    private static AadDefaultConfigurationProvider GetConfigurationProvider(ApplicationType applicationType) => applicationType switch
    {
        ApplicationType.Default => defaultConfigurationProvider,
        ApplicationType.TeamsNotification => teamsNotificationProvider,
        ApplicationType.UserPortraitSynchronization => userPortraitSyncProvider,
        ApplicationType.UsersPresence => userPresenceProvider,
        ApplicationType.KnowledgeBaseSharePoint => knowledgeBaseSharePointProvider,
        _ => throw new NotImplementedException($"Unknown application of type {applicationType}")
    };

    private class AadDefaultConfigurationProvider
    {
        /// <summary>
        /// The tenant comes from AAD_TenantId, else from the first AzureAdTenant row. It is cached
        /// for one day under a key shared by every provider, so all application types get the same
        /// default tenant. Throws when neither source has a value.
        /// </summary>
        protected virtual string GetTenantId()
        {
            string FetchTenantId()
            {
                // first try to get the tenant from configuration
                var tenantId = Configuration[ConfigurationNames.TenantId] ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(tenantId)) return tenantId;

                using var s = MimerexContext.GetConnectionScope();
                // TOP 1 without ORDER BY, so with several tenant rows the database decides which
                // one is returned.
                var tenant = s.Connection.QueryFirstOrDefault<AzureAdTenant>("SELECT TOP 1 * FROM AzureAdTenant", transaction: s.Transaction);

                if (tenant?.AzureTenantId is null)
                {
                    throw new InvalidOperationException("Microsoft Entra tenant is not configured");
                }

                return tenant.AzureTenantId;
            }

            return CacheUtil.GetOrCreateCachedItem(TenantIdCacheId, FetchTenantId, TimeSpan.FromDays(1));
        }

        protected virtual string GetApplicationId() => DbProperty.AzureApplicationId;

        protected virtual string GetClientSecret() =>
            Configuration[ConfigurationNames.ClientSecret] ?? string.Empty;

        /// <summary>
        /// Only a null tenantId triggers the default lookup; an empty string passes through
        /// unchanged.
        /// </summary>
        public AadSetting GetAadSetting(string tenantId = null)
        {
            return new AadSetting
            {
                TenantId = tenantId ?? GetTenantId(),
                ApplicationId = GetApplicationId(),
                Secret = GetClientSecret()
            };
        }
    }

    /// <summary>
    /// Overrides the application id and secret but inherits the tenant lookup, so a named
    /// application can use its own registration within the default tenant.
    /// </summary>
    private class AadConfigurationProviderWithFallback(string configurationName) : AadDefaultConfigurationProvider
    {
        private const string AppIdConfigurationNameSuffix = "_AAD_ApplicationId";
        private const string AppSecretConfigurationNameSuffix = "_AAD_ApplicationSecret";
        private readonly string ConfigurationName = configurationName;

        protected override string GetApplicationId()
        {
            var appId = Configuration[ConfigurationName + AppIdConfigurationNameSuffix] ?? string.Empty;

            if (string.IsNullOrWhiteSpace(appId))
            {
                appId = base.GetApplicationId();
            }

            return appId;
        }

        protected override string GetClientSecret()
        {
            var secret = Configuration[ConfigurationName + AppSecretConfigurationNameSuffix] ?? string.Empty;

            if (string.IsNullOrWhiteSpace(secret))
            {
                secret = base.GetClientSecret();
            }

            return secret;
        }
    }

    /// <summary>
    /// Exposes this helper through IWebServiceAuthenticationProvider; the explicit interface method
    /// forwards to the static GetAuthorizationHeaderValue.
    /// </summary>
    private class AzureAuthProvider : IWebServiceAuthenticationProvider
    {
        public bool ShouldUseAuthentication => ShouldUseAADLogin;

        public AadSetting GetAadSetting(ApplicationType applicationType = ApplicationType.Default, string tenantId = null)
        {
            return GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
        }

        string IWebServiceAuthenticationProvider.GetAuthorizationHeaderValue(string scope,
            ApplicationType applicationType, string tenantId)
        {
            return GetAuthorizationHeaderValue(scope, applicationType, tenantId);
        }
    }

    /// <summary>
    /// Builds a new client from the provider's setting and the resolved redirect URI. Within this
    /// class it is reached only through GetApp's cache.
    /// </summary>
    private static IConfidentialClientApplication CreateApp(ApplicationType applicationType, string tenantId)
    {
        var setting = GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
        var options = new ConfidentialClientApplicationOptions
        {
            ClientId = setting.ApplicationId,
            ClientSecret = setting.Secret,
            TenantId = setting.TenantId,
            RedirectUri = GetRedirectUri(),
            ClientName = "MIMEREX CA WS",
        };

        var app = ConfidentialClientApplicationBuilder
            .CreateWithApplicationOptions(options)
            .Build();

        return app;
    }

    /// <summary>
    /// Configuration keys read by this class; TenantId is the same key AADConfig reads.
    /// </summary>
    private static class ConfigurationNames
    {
        public const string ClientSecret = "AAD_ClientSecret";
        public const string TenantId = "AAD_TenantId";
        public const string RedirectUrl = "AAD_RedirectUrl";
    }
}
