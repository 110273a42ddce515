/*
 * Supplies Microsoft Entra settings and client-credential access tokens to the rest of the
 * service. The outer service resolves the tenant id (configuration first, then the tenant service)
 * and reads the default client id from a property. It also hands out a nested auth provider bound
 * to itself. That provider picks a configuration provider for each application type and builds an
 * MSAL confidential client app from the resulting tenant, application id and secret. It caches
 * that app per type and tenant and turns an acquired token into an Authorization header value.
 * Type-specific providers read their own id and secret keys and fall back to the shared values
 * when those are blank.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Context;
using Mimerex.API.Utils;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using System;
using APIServices = Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.Service.Services;

public class AzureAdService : ServiceBase, IAzureAdService
{
    private readonly IConfiguration configuration;
    private readonly APIServices.IMSEntraTenantService entraTenantService;
    private readonly IPropertyService propertyService;

    /// <summary>
    /// Same key as ConfigurationNames.TenantId in the nested provider; a non-blank value here takes
    /// precedence over the tenant service.
    /// </summary>
    private const string TenantIdConfigurationName = "AAD_TenantId";

    public AzureAdService(ILogger<AzureAdService> logger, IConfiguration configuration, IPropertyService propertyService, APIServices.IMSEntraTenantService entraTenantService) : base(logger)
    {
        this.configuration = configuration;
        this.propertyService = propertyService;
        this.entraTenantService = entraTenantService;
    }

    /// <summary>
    /// Consider AAD is configured, if corresponding tenant instance is created.
    /// </summary>
    /// <returns>True, if tenant is defined. False, otherwise.</returns>
    public bool IsTenantIdConfigured()
    {
        // Only a missing tenant (InvalidOperationException from GetTenantId) yields false; any
        // other exception from configuration or the tenant service propagates. This lookup is
        // uncached, unlike the one in the auth provider.
        try
        {
            GetTenantId();
        }
        catch (InvalidOperationException)
        {
            return false;
        }
        return true;
    }

    /// <returns>True, if should AzureAD login be used immediately, false, if authentication should be used only later for integrations.</returns>
    public bool ShouldUseAADLogin()
    {
        // A non-empty AzureApplicationId property is the only switch; tenant and secret are not
        // checked here.
        return !String.IsNullOrEmpty(GetClientId());
    }

    public IWebServiceAuthenticationProvider GetApiAuthProvider()
    {
        // Each call creates a new provider, but app instances live in CacheUtil under keys built
        // from type and tenant, not from the provider instance, so separate providers reuse them.
        return new AzureAuthProvider(this);
    }

    private string GetTenantId()
    {
        // Whitespace-only configuration counts as unset and falls through to the tenant service,
        // whose result is rejected only when null or empty.
        var tenantId = configuration[TenantIdConfigurationName];
        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            return tenantId;
        }

        tenantId = entraTenantService.GetForLogin();
        if (string.IsNullOrEmpty(tenantId))
        {
            throw new InvalidOperationException("Microsoft Entra tenant is not configured");
        }

        return tenantId;
    }

    private string GetClientId()
    {
        return propertyService.AzureApplicationId;
    }

    private class AzureAuthProvider : IWebServiceAuthenticationProvider
    {
        /// <summary>
        /// One key for all application types, so every type resolved without an explicit tenant
        /// shares a single cached tenant id.
        /// </summary>
        const string TenantIdCacheId = "TenantIdCache";
        private readonly AzureAdService serviceInstance;

        public AzureAuthProvider(AzureAdService serviceInstance)
        {
            this.serviceInstance = serviceInstance;
        }

        public bool ShouldUseAuthentication { get => serviceInstance.ShouldUseAADLogin(); }

        public string GetAuthorizationHeaderValue(string scope, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId = null)
        {
            // Unavailable authentication is reported as an empty header value rather than an
            // exception.
            if (!IsAuthenticationAvailable(applicationType))
            {
                return String.Empty;
            }

            var app = GetApp(applicationType, tenantId);

            try
            {
                // With no scope given, the app's own client id becomes the resource; for example,
                // client id abc gives the scope abc/.default.
                scope = String.IsNullOrEmpty(scope) ? app.AppConfig.ClientId + "/.default" : scope;

                // Blocks on the async MSAL call, so exceptions raised inside it arrive wrapped in
                // AggregateException, which the filter below unwraps one level.
                AuthenticationResult result =
                    app.AcquireTokenForClient(new string[] { scope })
                       .ExecuteAsync()
                       .Result;

                string header = result.CreateAuthorizationHeader();
                return header;
            }
            catch (Exception ex) when (ex is MsalClientException || (ex is AggregateException aggregate && aggregate.InnerException is MsalClientException))
            {
                // A client-side MSAL failure evicts the cached app so the next call rebuilds it
                // from current settings; the exception is rethrown unchanged. Other exception
                // types leave the cache untouched.
                RemoveAppCache(applicationType, tenantId);
                throw;
            }
        }

        private bool IsAuthenticationAvailable(IWebServiceAuthenticationProvider.ApplicationType applicationType)
        {
            // True when the default client id is set, or when the type's provider has its own
            // application id. The Default provider always answers false to the second check, so it
            // depends solely on the first.
            return ShouldUseAuthentication || GetConfigurationProvider(applicationType).HasApplicationIdConfigured();
        }

        private IConfidentialClientApplication GetApp(IWebServiceAuthenticationProvider.ApplicationType applicationType = default, string tenantId = null)
        {
            if (!IsAuthenticationAvailable(applicationType))
            {
                throw new InvalidOperationException("Microsoft Entra ID is not configured.");
            }

            // The key combines type and tenant; the factory runs only on a cache miss, and a
            // one-hour lifetime with the sliding-expiration flag is requested.
            var app = CacheUtil.GetOrCreateCachedItem(CreateClientCacheId(applicationType, tenantId),
                () => GetMicrosoftEntraApp(applicationType, tenantId), TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.SlidingExpiration);

            //reset cache in case of empty app settings (applications often need refreshed settings)
            if (String.IsNullOrEmpty(app.AppConfig.ClientSecret) || String.IsNullOrEmpty(app.AppConfig.ClientId))
            {
                // An app built while the id or secret was empty is evicted so the next call
                // rebuilds it, yet this call still returns that same app.
                RemoveAppCache(applicationType, tenantId);
            }

            return app;
        }

        public AadSetting GetAadSetting(IWebServiceAuthenticationProvider.ApplicationType applicationType = default,
            string tenantId = null)
        {
            return GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
        }

        private static string CreateClientCacheId(IWebServiceAuthenticationProvider.ApplicationType applicationType, String tenantId)
        {
            // Example: TeamsNotification with a null tenant gives
            // AzureAdApp_TeamsNotification_tenantId_, a key distinct from any explicit tenant id.
            return "AzureAdApp_" + Enum.GetName(typeof(IWebServiceAuthenticationProvider.ApplicationType), applicationType) + "_tenantId_" + tenantId;
        }

        private static void RemoveAppCache(IWebServiceAuthenticationProvider.ApplicationType applicationType, String tenantId)
        {
            CacheUtil.RemoveItem(CreateClientCacheId(applicationType, tenantId));
        }

        private IConfidentialClientApplication GetMicrosoftEntraApp(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId)
        {
            // Settings are read once, at build time; later configuration changes reach the app
            // only after its cache entry is removed or expires.
            var aadSetting = GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
            var clientApplicationOptions = new ConfidentialClientApplicationOptions
            {
                ClientId = aadSetting.ApplicationId,
                ClientSecret = aadSetting.Secret,
                TenantId = aadSetting.TenantId,
                ClientName = "Mimerex Service"
            };

            var app = ConfidentialClientApplicationBuilder.CreateWithApplicationOptions(clientApplicationOptions).Build();

            return app;
        }

        private AadDefaultConfigurationProvider GetConfigurationProvider(IWebServiceAuthenticationProvider.ApplicationType applicationType)
        {
            // A fresh provider is created on every call. Each non-default type gets its own
            // configuration key prefix, and unmapped values throw NotImplementedException.
            return applicationType switch
            {
                IWebServiceAuthenticationProvider.ApplicationType.Default => new AadDefaultConfigurationProvider(serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.TeamsNotification => new AadConfigurationProviderWithFallback("TeamsNotify", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.UserPortraitSynchronization => new AadConfigurationProviderWithFallback("UserPortrait", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.Intune => new AadConfigurationProviderWithFallback("Intune", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.UsersPresence => new AadConfigurationProviderWithFallback("UserPresence", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.KnowledgeBaseSharePoint => new AadConfigurationProviderWithFallback("KnowledgeBaseSharePoint", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.M365Licenses => new AadConfigurationProviderWithFallback("M365Licenses", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.AutomaticReplies => new AadConfigurationProviderWithFallback("AutomaticReplies", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.Calendar => new AadConfigurationProviderWithFallback("Calendar", serviceInstance),
                IWebServiceAuthenticationProvider.ApplicationType.Shifts => new AadConfigurationProviderWithFallback("Shifts", serviceInstance),
                _ => throw new NotImplementedException("Unknown application of type " + applicationType),
            };
        }

        private class AadDefaultConfigurationProvider
        {
            protected readonly AzureAdService serviceInstance;
            public AadDefaultConfigurationProvider(AzureAdService serviceInstance)
            {
                this.serviceInstance = serviceInstance ?? throw new ArgumentNullException(nameof(serviceInstance));
            }

            protected virtual string GetTenantId()
            {
                // Cached under the shared TenantIdCacheId; if no tenant is configured, the factory
                // throws InvalidOperationException.
                return CacheUtil.GetOrCreateCachedItem<string>(TenantIdCacheId, serviceInstance.GetTenantId, 10);
            }

            protected virtual string GetApplicationId()
            {
                return serviceInstance.GetClientId();
            }

            protected virtual string GetClientSecret()
            {
                return serviceInstance.configuration[ConfigurationNames.ClientSecret];
            }

            public virtual bool HasApplicationIdConfigured()
            {
                // The default provider never reports a type-specific id, so its availability comes
                // only from ShouldUseAuthentication.
                return false;
            }

            public AadSetting GetAadSetting(string tenantId = null)
            {
                // Only a null tenantId falls back to the cached lookup; an empty string is kept as
                // given.
                return new AadSetting
                {
                    TenantId = tenantId ?? GetTenantId(),
                    ApplicationId = GetApplicationId(),
                    Secret = GetClientSecret()
                };
            }
        }

        private class AadConfigurationProviderWithFallback : AadDefaultConfigurationProvider
        {
            const string AppIdConfigurationNameSuffix = "_AAD_ApplicationId";
            const string AppSecretConfigurationNameSuffix = "_AAD_ApplicationSecret";
            private readonly string ConfigurationName;

            public AadConfigurationProviderWithFallback(string configurationName, AzureAdService serviceInstance) : base(serviceInstance)
            {
                ConfigurationName = configurationName;
            }

            public override bool HasApplicationIdConfigured()
            {
                // Example: the prefix TeamsNotify reads TeamsNotify_AAD_ApplicationId; whitespace
                // counts as unset.
                return !string.IsNullOrWhiteSpace(serviceInstance.configuration[ConfigurationName + AppIdConfigurationNameSuffix]);
            }

            protected override string GetApplicationId()
            {
                var appId = serviceInstance.configuration[ConfigurationName + AppIdConfigurationNameSuffix];
                if (string.IsNullOrWhiteSpace(appId))
                {
                    // A blank type-specific id falls back to the shared AzureApplicationId
                    // property.
                    appId = base.GetApplicationId();
                }

                return appId;
            }

            protected override string GetClientSecret()
            {
                var secret = serviceInstance.configuration[ConfigurationName + AppSecretConfigurationNameSuffix];
                if (string.IsNullOrWhiteSpace(secret))
                {
                    // A blank type-specific secret falls back to the shared AAD_ClientSecret
                    // entry. The id and secret fall back independently, so a type can combine its
                    // own id with the shared secret.
                    secret = base.GetClientSecret();
                }

                return secret;
            }
        }

        private static class ConfigurationNames
        {
            public const string ClientSecret = "AAD_ClientSecret";
            public const string TenantId = "AAD_TenantId";
            public const string RedirectUrl = "AAD_RedirectUrl";
        }
    }
}
