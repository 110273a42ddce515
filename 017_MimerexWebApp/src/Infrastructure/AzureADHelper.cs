/*
 * Builds and caches MSAL confidential client applications for Microsoft Entra ID, one per
 * application type and tenant id, and uses them to get client-credential tokens as Authorization
 * header values. Each application type maps to a configuration provider. The default provider
 * reads the application id from DbProperty and the secret and tenant id from app configuration;
 * the named fallback providers first look for their own prefixed settings. Entra use is switched
 * on only by a non-empty application id in DbProperty. The class also builds redirect and
 * admin-consent URLs, clears the cache entries it fills, and checks every tenant database for a
 * configured application id.
 */
using System;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.Global.Connection;
using Mimerex.WebApp.Infrastructure.Auth.OriginWA;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;

namespace Mimerex.WebApp.Infrastructure
{
    public static class AzureADHelper
    {
        /// <summary>
        /// Cache key shared by GetTenantId and the default provider's GetTenantId, so whichever
        /// runs first fills the entry for both, with its own expiration.
        /// </summary>
        private const string TenantIdCacheId = "TenantIdCache";
        public const string SigningKeysCacheId = "AADSigningKeys";
        /// <summary>
        /// One provider instance per application type, created once and returned by
        /// GetConfigurationProvider; each string is the prefix of that type's own configuration
        /// keys.
        /// </summary>
        private static readonly AadDefaultConfigurationProvider defaultConfigurationProvider = new AadDefaultConfigurationProvider();
        private static readonly AadConfigurationProviderWithFallback teamsNotificationProvider = new AadConfigurationProviderWithFallback("TeamsNotify");
        private static readonly AadConfigurationProviderWithFallback userPortraitSyncProvider = new AadConfigurationProviderWithFallback("UserPortrait");
        private static readonly AadConfigurationProviderWithFallback userPresenceProvider = new AadConfigurationProviderWithFallback("UserPresence");
        private static readonly AadConfigurationProviderWithFallback intuneProvider = new AadConfigurationProviderWithFallback("Intune");
        private static readonly AadConfigurationProviderWithFallback knowledgeBaseSharePointProvider = new AadConfigurationProviderWithFallback("KnowledgeBaseSharePoint");
        private static readonly AadConfigurationProviderWithFallback microsoftLicensesProvider = new AadConfigurationProviderWithFallback("M365Licenses");
        private static readonly AadConfigurationProviderWithFallback automaticReplies = new AadConfigurationProviderWithFallback("AutomaticReplies");
        private static readonly AadConfigurationProviderWithFallback calendar = new AadConfigurationProviderWithFallback("Calendar");
        private static readonly AadConfigurationProviderWithFallback shifts = new AadConfigurationProviderWithFallback("Shifts");

        /// <summary>
        /// Throws InvalidOperationException when Entra is not configured. The client is built from
        /// the provider's settings only on a cache miss and is kept for a day under a key made from
        /// the type and the tenant id.
        /// </summary>
        public static IConfidentialClientApplication GetApp(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType = Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Default, string tenantId = null)
        {
            if (!ShouldUseAADLogin)
            {
                throw new InvalidOperationException("Microsoft Entra ID is not configured.");
            }

            var confidentialClientApp = CacheUtil.GetOrCreateCachedItem(
                cacheId: CreateClientCacheId(applicationType, tenantId),
                itemCreator: () =>
                {
                    AadSetting aadSetting = GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
                    var options = new ConfidentialClientApplicationOptions
                    {
                        ClientId = aadSetting.ApplicationId,
                        ClientSecret = aadSetting.Secret,
                        TenantId = aadSetting.TenantId,
                        RedirectUri = GetRedirectUri(),
                        ClientName = "MIMEREX WebApp"
                    };

                    return ConfidentialClientApplicationBuilder
                        .CreateWithApplicationOptions(options)
                        .Build();
                },
                flags: CacheUtil.SpecialCacheFlags.CreatingIsExpensive,
                cacheExpiration: TimeSpan.FromDays(1));

            // A client built with a missing secret or id is still returned, but its cache entry is
            // evicted so that the next call rebuilds it from the current settings.
            if (string.IsNullOrEmpty(confidentialClientApp.AppConfig.ClientSecret) || string.IsNullOrEmpty(confidentialClientApp.AppConfig.ClientId))
            {
                RemoveAppCache(applicationType, tenantId);
            }

            return confidentialClientApp;
        }

        private static void RemoveAppCache(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId)
        {
            CacheUtil.RemoveItem(CreateClientCacheId(applicationType, tenantId));
        }

        /// <summary>
        /// Evaluated from DbProperty on every access.
        /// </summary>
        public static bool ShouldUseAADLogin => !string.IsNullOrWhiteSpace(GetClientId());

        /// <summary>
        /// Returns an empty string when Entra is not configured, so callers send no header in that
        /// case.
        /// </summary>
        public static string GetAuthorizationHeaderValue(string scope, Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId = null)
        {
            if (!ShouldUseAADLogin)
            {
                return string.Empty;
            }

            var confidentialClientApp = GetApp(applicationType, tenantId);
            try
            {
                // With no scope, the app's own default scope is requested, for example
                // <clientId>/.default.
                scope = string.IsNullOrEmpty(scope) ? confidentialClientApp.AppConfig.ClientId + "/.default" : scope;
                // Blocks on the asynchronous call, so failures arrive wrapped in
                // AggregateException; the filter below unwraps that one level.
                var authenticationResult = confidentialClientApp.AcquireTokenForClient(new string[] { scope }).ExecuteAsync().Result;
                var authenticationHeaderValue = authenticationResult.CreateAuthorizationHeader();
                return authenticationHeaderValue;
            }
            catch (Exception ex) when (ex is MsalClientException || (ex is AggregateException aggregate && aggregate.InnerException is MsalClientException))
            {
                RemoveAppCache(applicationType, tenantId);
                throw;
            }
        }

        public static IWebServiceAuthenticationProvider GetApiAuthProvider()
        {
            return new AzureAuthProvider();
        }

        public static string GetClientId()
        {
            return DbProperty.AzureApplicationId;
        }

        public static string GetTenantId()
        {
            // A non-blank AAD_TenantId configuration value wins; otherwise the tenant comes from
            // MSEntraTenant.GetForLogin.
            string fetchTenantId()
            {
                IConfiguration configuration = DIContainerAccessor.Get<IConfiguration>();

                string tenantId = configuration.GetValue<string>(ConfigurationNames.TenantId);
                if (!string.IsNullOrWhiteSpace(tenantId))
                {
                    return tenantId;
                }

                return MSEntraTenant.GetForLogin();
            }

            return CacheUtil.GetOrCreateCachedItem(TenantIdCacheId, fetchTenantId, 10);
        }

        private static string CreateClientCacheId(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId)
        {
            // Example: type Default with tenant null gives AzureAdApp_Default_tenantId_ with an
            // empty suffix, so a null and an empty tenant id share one entry.
            return $"AzureAdApp_{Enum.GetName(typeof(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType), applicationType)}_tenantId_{tenantId}";
        }

        /// <summary>
        /// Uses AAD_RedirectUrl or else ~/Account/LoginMicrosoftEndpoint. A leading ~/ is resolved
        /// against DbProperty.WebAppUrl with exactly one slash between them: a base X without a
        /// trailing slash gives X/Account/LoginMicrosoftEndpoint. Absolute values are returned as
        /// they stand.
        /// </summary>
        public static string GetRedirectUri()
        {
            IConfiguration configuration = DIContainerAccessor.Get<IConfiguration>();
            string redirect = configuration.GetValue<string>(ConfigurationNames.RedirectUrl);
            if (string.IsNullOrEmpty(redirect))
            {
                redirect = "~/Account/LoginMicrosoftEndpoint";
            }

            if (redirect.StartsWith("~/"))
            {
                string basePath = DbProperty.WebAppUrl;
                if (!basePath.EndsWith("/"))
                {
                    basePath += "/";
                }

                redirect = basePath + redirect.Substring(2);
            }

            return redirect;
        }

        /// <summary>
        /// Base64Url without padding: the UTF-8 bytes are Base64-encoded, trailing '=' characters
        /// are removed, '+' becomes '-' and '/' becomes '_'.
        /// </summary>
        private static string B64Url(string s) =>
        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s))
               .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// Builds the Entra v2 admin-consent URL for the application and tenant of the given type;
        /// a null scope becomes the application's .default scope.
        /// </summary>
        public static string GenerateAdminConsentLink(
           Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType,
           string tenantId = null,
           string scope = null,
           string state = null)
        {

            AadSetting aadSetting = GetConfigurationProvider(applicationType).GetAadSetting(tenantId);

            if (scope == null)
                scope = aadSetting.ApplicationId + "/.default";

            var originWaOptions = DIContainerAccessor.Get<IOptions<OriginWAOptions>>()?.Value;
            if (originWaOptions != null && originWaOptions.IsEnabled)
            {
                // Admin consent redirects to the /Auth/EntraCallback endpoint; the state carries
                // the target host id and the relative return path, each Base64Url-encoded.
                var waamEntraCallbackUri = originWaOptions.WaamBaseUrl.TrimEnd('/') + "/Auth/EntraCallback";

                // Only the path and query of the redirect URI are carried, so the callback can
                // return to the same path; a relative redirect is passed as it stands.
                string originalRedirectUri = GetRedirectUri();
                string returnPath = Uri.TryCreate(originalRedirectUri, UriKind.Absolute, out var rp)
                    ? rp.PathAndQuery
                    : originalRedirectUri;

                // The web app host is mapped to an origin identifier; an unparsable WebAppUrl
                // passes an empty host.
                string targetHost = originWaOptions.ResolveOriginIdentifier(
                    Uri.TryCreate(DbProperty.WebAppUrl, UriKind.Absolute, out var wu) ? wu.Host : string.Empty);

                // The layout is callerState:host:path. The Base64Url parts contain no ':', and a
                // null state gives an empty first field.
                string innerState = $"{state}:{B64Url(targetHost)}:{B64Url(returnPath)}";

                // Every query value is percent-escaped in this branch.
                return $"https://login.microsoftonline.com/{aadSetting.TenantId}/v2.0/adminconsent" +
                    $"?client_id={Uri.EscapeDataString(aadSetting.ApplicationId)}" +
                    $"&scope={Uri.EscapeDataString(scope)}" +
                    $"&redirect_uri={Uri.EscapeDataString(waamEntraCallbackUri)}" +
                    $"&state={Uri.EscapeDataString(innerState)}";
            }

            // Without origin routing, the values are inserted as they stand and the redirect goes
            // directly to GetRedirectUri.
            var consentLinkUrl = $"https://login.microsoftonline.com/" +
                $"{aadSetting.TenantId}/v2.0/adminconsent" +
                $"?client_id={aadSetting.ApplicationId}" +
                $"&scope={scope}" +
                $"&redirect_uri={GetRedirectUri()}" +
                $"&state={state}";
            return consentLinkUrl;
        }

        /// <summary>
        /// Removes the tenant id entry and, for each application type, only the client cached for
        /// the null tenant; clients cached for explicit tenant ids stay until they expire.
        /// </summary>
        public static void ClearCache()
        {
            CacheUtil.RemoveItem(TenantIdCacheId);
            foreach (Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType in Enum.GetValues(typeof(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType)))
            {
                CacheUtil.RemoveItem(CreateClientCacheId(applicationType, tenantId: null));
            }
        }

        /// <summary>
        /// Maps each enum value to its provider; a value without a case throws
        /// NotImplementedException.
        /// </summary>
        private static AadDefaultConfigurationProvider GetConfigurationProvider(Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType applicationType)
        {
            switch (applicationType)
            {
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Default:
                    return defaultConfigurationProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.TeamsNotification:
                    return teamsNotificationProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization:
                    return userPortraitSyncProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.UsersPresence:
                    return userPresenceProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Intune:
                    return intuneProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.KnowledgeBaseSharePoint:
                    return knowledgeBaseSharePointProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.M365Licenses:
                    return microsoftLicensesProvider;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies:
                    return automaticReplies;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Calendar:
                    return calendar;
                case Mimerex.API.Context.IWebServiceAuthenticationProvider.ApplicationType.Shifts:
                    return shifts;
                default:
                    throw new NotImplementedException($"Unknown application of type {applicationType}");
            }
        }

        /// <summary>
        /// Checks whether Microsoft Entra ID sign-in is configured in any tenant.
        /// </summary>
        public static bool IsAuthEnabledInAnyTenant()
        {
            // Single-tenant: only this database's DbProperty is checked. Multitenant: each tenant
            // database is queried directly for the AzureApplicationId row, stopping at the first
            // non-empty value; the result is false when no tenant has one.
            if (!Multitenant.IsEnabled)
            {
                return !string.IsNullOrEmpty(DbProperty.AzureApplicationId);
            }

            foreach (Tenant tenant in Multitenant.AllTenants)
            {
                using (SqlConnection connection = new SqlConnection(tenant.ConnectionString))
                {
                    string result = connection.ExecuteScalar<string>(
                        "SELECT sPropertyValue from tProperty where sProperty='AzureApplicationId'", new { });
                    if (!string.IsNullOrEmpty(result))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Supplies the settings for the Default type; its virtual getters are the hooks that the
        /// fallback provider overrides.
        /// </summary>
        private class AadDefaultConfigurationProvider
        {
            protected virtual string GetTenantId()
            {
                string fetchTenantId()
                {
                    IConfiguration configuration = DIContainerAccessor.Get<IConfiguration>();

                    string tenantId = configuration.GetValue<string>(ConfigurationNames.TenantId);
                    if (!string.IsNullOrWhiteSpace(tenantId))
                    {
                        return tenantId;
                    }

                    return MSEntraTenant.GetForLogin();
                }

                return CacheUtil.GetOrCreateCachedItem(
                    cacheId: TenantIdCacheId,
                    itemCreator: fetchTenantId,
                    cacheExpiration: TimeSpan.FromDays(1));
            }

            protected virtual string GetApplicationId()
            {
                return DbProperty.AzureApplicationId;
            }

            protected virtual string GetClientSecret()
            {
                return DIContainerAccessor.Get<IConfiguration>().GetValue<string>(ConfigurationNames.ClientSecret);
            }

            /// <summary>
            /// An explicit tenant id overrides the configured one; the id and the secret come from
            /// the overridable getters.
            /// </summary>
            public AadSetting GetAadSetting(string tenantId = null)
            {
                return new AadSetting()
                {
                    TenantId = tenantId ?? GetTenantId(),
                    ApplicationId = GetApplicationId(),
                    Secret = GetClientSecret()
                };
            }
        }

        /// <summary>
        /// Reads &lt;name&gt;_AAD_ApplicationId and &lt;name&gt;_AAD_ApplicationSecret from
        /// configuration, for example TeamsNotify_AAD_ApplicationId. Each value falls back to the
        /// default source on its own when it is blank. The tenant id is resolved exactly as in the
        /// default provider.
        /// </summary>
        private class AadConfigurationProviderWithFallback : AadDefaultConfigurationProvider
        {
            private const string AppIdConfigurationNameSuffix = "_AAD_ApplicationId";
            private const string AppSecretConfigurationNameSuffix = "_AAD_ApplicationSecret";
            private readonly string ConfigurationName;

            public AadConfigurationProviderWithFallback(string configurationName)
            {
                ConfigurationName = configurationName;
            }

            protected override string GetApplicationId()
            {
                IConfiguration configuration = DIContainerAccessor.Get<IConfiguration>();
                string appId = configuration.GetValue<string>(ConfigurationName + AppIdConfigurationNameSuffix);
                if (string.IsNullOrWhiteSpace(appId))
                {
                    appId = base.GetApplicationId();
                }

                return appId;
            }

            protected override string GetClientSecret()
            {
                IConfiguration configuration = DIContainerAccessor.Get<IConfiguration>();
                string clientSecret = configuration.GetValue<string>(ConfigurationName + AppSecretConfigurationNameSuffix);
                if (string.IsNullOrWhiteSpace(clientSecret))
                {
                    clientSecret = base.GetClientSecret();
                }

                return clientSecret;
            }
        }

        /// <summary>
        /// Keys read from IConfiguration by the providers, GetTenantId and GetRedirectUri.
        /// </summary>
        private static class ConfigurationNames
        {
            public const string ClientSecret = "AAD_ClientSecret";
            public const string TenantId = "AAD_TenantId";
            public const string RedirectUrl = "AAD_RedirectUrl";
        }

        /// <summary>
        /// Exposes this helper through IWebServiceAuthenticationProvider. Each member forwards to
        /// the static members, so callers of the interface share the same cached clients and
        /// settings.
        /// </summary>
        private class AzureAuthProvider : IWebServiceAuthenticationProvider
        {
            public bool ShouldUseAuthentication => ShouldUseAADLogin;
            public AadSetting GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType applicationType = IWebServiceAuthenticationProvider.ApplicationType.Default, string tenantId = null)
            {
                return GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
            }

            string IWebServiceAuthenticationProvider.GetAuthorizationHeaderValue(string scope, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId)
            {
                return AzureADHelper.GetAuthorizationHeaderValue(scope, applicationType, tenantId);
            }
        }
    }
}
