/*
 * Builds and caches MSAL confidential client applications for Microsoft Entra ID, and uses them to
 * get client-credential tokens as ready-made Authorization header values. Each ApplicationType
 * maps to a configuration provider that supplies tenant, application id and secret. The default
 * provider reads top-level configuration first, then the "AppSettings" section, then further
 * fallbacks. The per-feature providers first try keys with a feature prefix. Clients are cached
 * per application type and tenant. A cached client that lacks an id or secret, or whose token
 * request fails with MsalClientException, is evicted so that the next call rebuilds it from
 * current settings.
 */
using System;
using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Microsoft.Identity.Client;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;

namespace Mimerex.RestApi.Infrastructure.Helpers
{
    public static class AzureADHelper
    {
        private const string TenantIdCacheId = "TenantIdCache";

        /// <summary>
        /// Returns the cached client for this application type and tenant, creating it on a cache
        /// miss. Throws InvalidOperationException when no client id can be found anywhere.
        /// </summary>
        public static IConfidentialClientApplication GetApp(

            ApplicationType applicationType = ApplicationType.Default,
            string? tenantId = null)
        {

            // Reads the settings at creation time only. A change to configuration reaches an
            // existing client only after its cache entry is removed or expires.
            static IConfidentialClientApplication CreateClient(ApplicationType applicationType, string? tenantId)
            {
                var aadSetting = GetConfigurationProvider(applicationType).GetAadSetting(tenantId);

                var options = new ConfidentialClientApplicationOptions
                {
                    ClientId = aadSetting.ApplicationId,
                    ClientSecret = aadSetting.Secret,
                    TenantId = aadSetting.TenantId,
                    ClientName = "MIMEREX REST API",
                };

                var app = ConfidentialClientApplicationBuilder
                    .CreateWithApplicationOptions(options)
                    .Build();

                return app;
            }

            // Checked before the cache is touched, so nothing is cached while no client id is
            // configured.
            if (!ShouldUseAADLogin)
            {
                throw new InvalidOperationException("Microsoft Entra ID is not configured.");
            }

            var cachedClient = CacheUtil.GetOrCreateCachedItem(
                CreateClientCacheId(applicationType, tenantId),
                () => CreateClient(applicationType, tenantId),
                TimeSpan.FromDays(1),
                CacheUtil.SpecialCacheFlags.DontUpdateItem);

            // This call still returns a client built with an empty id or secret. Removing its
            // cache entry makes the next call read configuration again instead of reusing that
            // client for a day.
            if (string.IsNullOrEmpty(cachedClient.AppConfig.ClientSecret) || string.IsNullOrEmpty(cachedClient.AppConfig.ClientId))
            {
                RemoveAppCache(applicationType, tenantId);
            }

            return cachedClient;
        }

        private static string CreateClientCacheId(ApplicationType applicationType, string? tenantId)
        {
            // The key combines type name and tenant. For example, Default with tenant "t1" gives
            // "AzureAdApp_Default_tenantId_t1", and a null tenant gives
            // "AzureAdApp_Default_tenantId_". A null tenant therefore shares one entry per type.
            return $"AzureAdApp_{Enum.GetName(applicationType) + "_tenantId_" + tenantId}";
        }

        private static void RemoveAppCache(ApplicationType applicationType, string? tenantId)
        {
            var cacheKey = CreateClientCacheId(applicationType, tenantId);
            CacheUtil.RemoveItem(cacheKey);
        }

        /// <summary>
        /// Evaluated on every access, so it re-reads configuration each time it is checked.
        /// </summary>
        public static bool ShouldUseAADLogin => !string.IsNullOrWhiteSpace(GetClientId());

        /// <summary>
        /// Returns an empty string instead of throwing when Entra ID is not configured, unlike
        /// GetApp. Callers can pass the result straight on as a header value.
        /// </summary>
        public static string GetAuthorizationHeaderValue(string scope, ApplicationType applicationType, string? tenantId = null)
        {
            if (!ShouldUseAADLogin)
            {
                return string.Empty;
            }
            var app = GetApp(applicationType, tenantId);
            try
            {
                // With no scope given, it defaults to the app's own "{clientId}/.default"
                // resource.
                scope = string.IsNullOrEmpty(scope) ? app.AppConfig.ClientId + "/.default" : scope;
                // Blocks on the async call through .Result. A failure can therefore arrive wrapped
                // in an AggregateException, which is why the catch filter checks both the
                // exception and its inner exception.
                var authenticationResult = app.AcquireTokenForClient(new[] { scope }).ExecuteAsync().Result;
                var value = authenticationResult.CreateAuthorizationHeader();

                return value;
            }
            catch (Exception ex) when (ex is MsalClientException || (ex is AggregateException aggregate && aggregate.InnerException is MsalClientException))
            {
                // Evicts the client so that the next call builds a fresh one, possibly with
                // corrected settings. The plain rethrow keeps the original stack trace.
                RemoveAppCache(applicationType, tenantId);
                throw;
            }
        }

        /// <summary>
        /// Returns a new wrapper on each call. It holds no state of its own and delegates to this
        /// class's static members.
        /// </summary>
        public static IWebServiceAuthenticationProvider GetApiAuthProvider()
        {
            return new AzureAuthProvider();
        }

        /// <summary>
        /// Lookup order is top-level key, then the "AppSettings" section, then DbProperty. A null
        /// result from one source moves on to the next.
        /// </summary>
        public static string? GetClientId()
        {
            return ConfigurationManagerAccessor.Configuration[ConfigurationNames.AzureApplicationId]
                   ?? ConfigurationManagerAccessor.Configuration.GetSection("AppSettings")[ConfigurationNames.AzureApplicationId]
                   ?? DbProperty.AzureApplicationId;
        }

        /// <summary>
        /// Same two configuration sources as GetClientId, but with no DbProperty fallback, so this
        /// may return null.
        /// </summary>
        public static string? GetAdditionalAudience()
        {
            return ConfigurationManagerAccessor.Configuration[ConfigurationNames.AdditionalAudience]
                   ?? ConfigurationManagerAccessor.Configuration.GetSection("AppSettings")[ConfigurationNames.AdditionalAudience];
        }

        /// <summary>
        /// Adapts the static helpers to IWebServiceAuthenticationProvider. Its GetAadSetting goes
        /// through the same provider selection that GetApp uses.
        /// </summary>
        private class AzureAuthProvider : IWebServiceAuthenticationProvider
        {
            public bool ShouldUseAuthentication => ShouldUseAADLogin;

            public AadSetting GetAadSetting(ApplicationType applicationType = ApplicationType.Default, string? tenantId = null)
                => GetConfigurationProvider(applicationType).GetAadSetting(tenantId);

            string IWebServiceAuthenticationProvider.GetAuthorizationHeaderValue(string scope, ApplicationType applicationType, string? tenantId)
                => GetAuthorizationHeaderValue(scope, applicationType, tenantId);
        }

        /// <summary>
        /// Configuration key names shared by GetClientId, GetAdditionalAudience and the default
        /// provider.
        /// </summary>
        private static class ConfigurationNames
        {
            public const string ClientSecret = "AAD_ClientSecret";
            public const string TenantId = "AAD_TenantId";
            public const string AzureApplicationId = "AAD_ApplicationId";
            public const string AdditionalAudience = "AAD_AdditionalAudience";
        }

        private static readonly AadDefaultConfigurationProvider defaultConfigurationProvider = new AadDefaultConfigurationProvider();

        /// <summary>
        /// Each name is joined with the suffixes in AadConfigurationProviderWithFallback. For
        /// example, "TeamsNotify" looks up "TeamsNotify_AAD_ApplicationId" and
        /// "TeamsNotify_AAD_ApplicationSecret".
        /// </summary>
        private static readonly AadConfigurationProviderWithFallback
            teamsNotificationProvider = new AadConfigurationProviderWithFallback("TeamsNotify"),
            userPortraitSyncProvider = new AadConfigurationProviderWithFallback("UserPortrait"),
            userPresenceProvider = new AadConfigurationProviderWithFallback("UserPresence"),
            knowledgeBaseSharePointProvider = new AadConfigurationProviderWithFallback("KnowledgeBaseSharePoint");

        /// <summary>
        /// Any ApplicationType value not listed throws NotImplementedException, so a new enum
        /// member needs a case here before GetApp can serve it.
        /// </summary>
        private static AadDefaultConfigurationProvider GetConfigurationProvider(ApplicationType applicationType)
        {
            return applicationType switch
            {
                ApplicationType.Default => defaultConfigurationProvider,
                ApplicationType.TeamsNotification => teamsNotificationProvider,
                ApplicationType.UserPortraitSynchronization => userPortraitSyncProvider,
                ApplicationType.UsersPresence => userPresenceProvider,
                ApplicationType.KnowledgeBaseSharePoint => knowledgeBaseSharePointProvider,
                _ => throw new NotImplementedException("Unknown application of type " + applicationType.ToString()),
            };
        }

        private class AadDefaultConfigurationProvider
        {
            protected virtual string GetTenantId()
            {
                // A configured tenant id wins. An empty or whitespace value falls back to
                // MSEntraTenant.GetForLogin().
                string FetchTenantId()
                {
                    var id = GetFromConfig(ConfigurationNames.TenantId) ?? "";
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        return id;
                    }
                    return MSEntraTenant.GetForLogin();
                }

                // The cache key is one fixed string, so every provider and application type shares
                // the same resolved tenant id.
                return CacheUtil.GetOrCreateCachedItem(TenantIdCacheId, FetchTenantId, 10);
            }

            protected virtual string GetApplicationId()
            {
                // Only a missing key (null) falls through to DbProperty. An empty configured value
                // is returned as is.
                return GetFromConfig(ConfigurationNames.AzureApplicationId) ?? DbProperty.AzureApplicationId;
            }

            protected virtual string GetClientSecret()
            {
                // A missing secret becomes "". GetApp then evicts the client built with it.
                return GetFromConfig(ConfigurationNames.ClientSecret) ?? "";
            }

            /// <summary>
            /// An explicit tenantId skips both configuration and the cached tenant lookup. Id and
            /// secret come from the overridable getters, so subclasses change only those.
            /// </summary>
            public AadSetting GetAadSetting(string? tenantId = null)
            {
                return new AadSetting
                {
                    TenantId = tenantId ?? GetTenantId(),
                    ApplicationId = GetApplicationId(),
                    Secret = GetClientSecret(),
                };
            }

            /// <summary>
            /// A top-level key takes precedence over the same key inside the "AppSettings" section.
            /// </summary>
            protected static string? GetFromConfig(string key)
            {
                return ConfigurationManagerAccessor.Configuration[key] ?? ConfigurationManagerAccessor.Configuration.GetSection("AppSettings")[key];
            }
        }

        /// <summary>
        /// Uses feature-specific credentials when present and otherwise reuses the default
        /// application's credentials. The tenant is always resolved by the base class.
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
                var configurationName = ConfigurationName + AppIdConfigurationNameSuffix;

                var appIdFromConfig = GetFromConfig(configurationName);

                // Both missing and whitespace-only prefixed values fall back to the default
                // application id.
                if (string.IsNullOrWhiteSpace(appIdFromConfig))
                {
                    appIdFromConfig = base.GetApplicationId();
                }
                return appIdFromConfig;
            }

            protected override string GetClientSecret()
            {
                var configurationName = ConfigurationName + AppSecretConfigurationNameSuffix;

                var appSecretFromConfig = GetFromConfig(configurationName);

                // Both missing and whitespace-only prefixed secrets fall back to the default
                // secret, which may itself be "".
                if (string.IsNullOrWhiteSpace(appSecretFromConfig))
                {
                    appSecretFromConfig = base.GetClientSecret();
                }
                return appSecretFromConfig;
            }
        }
    }
}
