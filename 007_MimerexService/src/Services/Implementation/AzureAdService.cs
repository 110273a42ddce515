/*
 * Decides whether Microsoft Entra ID login is used, and hands out an authentication provider that
 * turns a scope into an HTTP Authorization header value through the client-credentials flow.
 * AzureAdService reads the tenant from configuration or from the Entra tenant service, and reads
 * the application id from the property service. The nested AzureAuthProvider calls back into those
 * private members. For each application type, a configuration provider assembles the tenant,
 * application id and secret, and these build an MSAL confidential client that is cached per type
 * and tenant. MSAL client errors evict that cached client, so the next request builds it again
 * from the current settings.
 */
using Microsoft.Identity.Client;
using System;
using Mimerex.API.Utils;
using Microsoft.Extensions.Configuration;
using Mimerex.API.Context;
using Mimerex.API.Common.Model;
using static Mimerex.API.Context.IWebServiceAuthenticationProvider;

namespace Mimerex.Service.Services.Implementation
{
    public class AzureAdService : ServiceBase, IAzureAdService
    {
        private readonly IConfiguration configuration;
        private readonly Mimerex.API.Common.Service.IMSEntraTenantService entraTenantService;
        private readonly IPropertyService propertyService;

        /// <summary>
        /// Configuration key that is checked before the Entra tenant service; a blank or whitespace
        /// value counts as absent.
        /// </summary>
        private const string TenantIdConfigurationName = "AAD_TenantId";

        public AzureAdService(ILogger<AzureAdService> logger, IConfiguration configuration, IPropertyService propertyService, Mimerex.API.Common.Service.IMSEntraTenantService entraTenantService) : base(logger)
        {
            this.configuration = configuration;
            this.propertyService = propertyService;
            this.entraTenantService = entraTenantService;
        }

        /// <summary>
        /// Reports whether a tenant can be resolved by catching the exception GetTenantId throws
        /// when neither source yields one; exceptions of any other type still propagate.
        /// </summary>
        public bool IsTenantIdConfigured()
        {
            try
            {
                GetTenantId();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// AAD login counts as enabled whenever the property service returns a non-empty
        /// application id; the tenant and secret are not checked here.
        /// </summary>
        public bool ShouldUseAADLogin()
        {
            return !string.IsNullOrEmpty(GetClientId());
        }

        /// <summary>
        /// Each call returns a new provider that wraps this service, but clients and tenant ids are
        /// kept in CacheUtil, so all providers share them.
        /// </summary>
        public IWebServiceAuthenticationProvider GetApiAuthProvider()
        {
            return new AzureAuthProvider(this);
        }

        /// <summary>
        /// Configuration wins over the Entra tenant service. The configuration value is tested with
        /// IsNullOrWhiteSpace, but the service result only with IsNullOrEmpty, so a whitespace
        /// tenant from the service is returned as it is.
        /// </summary>
        private string GetTenantId()
        {
            var tenantIdConfiguration = this.configuration[TenantIdConfigurationName];
            if (!string.IsNullOrWhiteSpace(tenantIdConfiguration))
            {
                return tenantIdConfiguration;
            }
            var tenantId = entraTenantService.GetForLogin();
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
            /// One cache key for the default tenant, shared by all application types, since
            /// resolving the default tenant does not depend on the type.
            /// </summary>
            private const string TenantIdCacheId = "TenantIdCache";
            private readonly AzureAdService serviceInstance;

            public AzureAuthProvider(AzureAdService serviceInstance)
            {
                this.serviceInstance = serviceInstance;
            }

            public bool ShouldUseAuthentication => serviceInstance.ShouldUseAADLogin();
            /// <summary>
            /// When neither the global application id nor a type-specific one is configured, the
            /// caller gets an empty string instead of a header, not an exception.
            /// </summary>
            public string GetAuthorizationHeaderValue(string scope, IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId = null)
            {
                var useTokenOfAzureAD = IsAuthenticationAvailable(applicationType);
                if (!useTokenOfAzureAD)
                {
                    return string.Empty;
                }
                var app = GetApp(applicationType, tenantId);
                try
                {
                    // With no scope given, the client's own resource is requested: an application
                    // id of 'abc' gives the scope 'abc/.default'.
                    scope = string.IsNullOrEmpty(scope) ? app.AppConfig.ClientId + "/.default" : scope;
                    // Reading .Result wraps failures in an AggregateException, which is why the
                    // catch filter also inspects the inner exception.
                    var authenticationResult = app
                        .AcquireTokenForClient(new[] { scope })
                        .ExecuteAsync().Result;
                    var tokenString = authenticationResult.CreateAuthorizationHeader();
                    return tokenString;
                }
                catch (Exception ex) when (ex is MsalClientException || (ex is AggregateException aggregate && aggregate.InnerException is MsalClientException))
                {
                    // Evicts the cached client for this type and tenant, so a client built from
                    // wrong settings is not reused for up to an hour; the bare throw keeps the
                    // original stack trace.
                    RemoveAppCache(applicationType, tenantId);
                    throw;
                }
                
            }

            /// <summary>
            /// True for every type when the global application id is set. Otherwise a type
            /// qualifies only when its own '&lt;Name&gt;_AAD_ApplicationId' setting is non-blank.
            /// Example: with only TeamsNotify_AAD_ApplicationId set, this gives true for
            /// TeamsNotify and false for Mimerex.
            /// </summary>
            private bool IsAuthenticationAvailable(IWebServiceAuthenticationProvider.ApplicationType applicationType)
            {
                if (ShouldUseAuthentication)
                {
                    return true;
                }
                else
                {
                    var provider = GetConfigurationProvider(applicationType);
                    return provider.HasApplicationIdConfigured();
                }
            }

            private IConfidentialClientApplication GetApp(IWebServiceAuthenticationProvider.ApplicationType applicationType = ApplicationType.Mimerex, string tenantId = null)
            {
                if (!IsAuthenticationAvailable(applicationType))
                {
                    throw new InvalidOperationException("Microsoft Entra ID is not configured.");
                }

                // The key combines type and tenant, so a client cached for one tenant is not
                // returned for another. Entries last one hour and carry the DatabaseAware flag,
                // and the factory builds the client from the settings current at that moment.
                var app = CacheUtil.GetOrCreateCachedItem(CreateClientCacheId(applicationType, tenantId), ()=>CreateClient(applicationType), TimeSpan.FromHours(1), CacheUtil.SpecialCacheFlags.DatabaseAware);

                // A client built with an empty secret or id is dropped from the cache, so the next
                // call tries again with fresh settings; this call still returns it.
                if (string.IsNullOrEmpty(app.AppConfig.ClientSecret) || string.IsNullOrEmpty(app.AppConfig.ClientId))
                {
                    RemoveAppCache(applicationType, tenantId);
                }
                return app;

                // The local function captures the outer tenantId; a null tenant falls back to the
                // default tenant inside GetAadSetting.
                IConfidentialClientApplication CreateClient(IWebServiceAuthenticationProvider.ApplicationType applicationType)
                {
                    var aadSetting = GetConfigurationProvider(applicationType).GetAadSetting(tenantId);
                    var options = new ConfidentialClientApplicationOptions
                    {
                        ClientId = aadSetting.ApplicationId,
                        ClientSecret = aadSetting.Secret,
                        TenantId = aadSetting.TenantId,
                        ClientName = "Mimerex Service"
                    };
                    var client = ConfidentialClientApplicationBuilder.CreateWithApplicationOptions(options).Build();
                    return client;
                }
            }

            /// <summary>
            /// Exposes the resolved settings for a type without building a client, using the same
            /// fallback rules the client uses.
            /// </summary>
            public AadSetting GetAadSetting(ApplicationType applicationType = ApplicationType.Mimerex, string tenantId = null)
            {
                var configurationProvider = GetConfigurationProvider(applicationType);
                return configurationProvider.GetAadSetting(tenantId);
            }

            private static string CreateClientCacheId(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId)
            {
                // Example: TeamsNotify with tenant 't1' gives
                // 'AzureAdApp_TeamsNotify_tenantId_t1'; a null tenant leaves the key ending in
                // '_tenantId_'.
                return "AzureAdApp_" + Enum.GetName(typeof(IWebServiceAuthenticationProvider.ApplicationType), applicationType) + "_tenantId_" + tenantId;
            }

            private static void RemoveAppCache(IWebServiceAuthenticationProvider.ApplicationType applicationType, string tenantId)
            {
                CacheUtil.RemoveItem(CreateClientCacheId(applicationType, tenantId));
            }

            private AadDefaultConfigurationProvider GetConfigurationProvider(ApplicationType applicationType)
            {
                // Mimerex always uses the default settings. Every other type first reads settings
                // under its own name and falls back to the defaults. A new enum value must be
                // added here, or it fails with NotImplementedException.
                switch (applicationType)
                {
                    case ApplicationType.Mimerex:
                        return new AadDefaultConfigurationProvider(serviceInstance);
                    case ApplicationType.TeamsNotify:
                        return new AadConfigurationProviderWithFallback("TeamsNotify", serviceInstance);
                    case ApplicationType.UserPortrait:
                        return new AadConfigurationProviderWithFallback("UserPortrait", serviceInstance);
                    case ApplicationType.Intune:
                        return new AadConfigurationProviderWithFallback("Intune", serviceInstance);
                    case ApplicationType.UserPresence:
                        return new AadConfigurationProviderWithFallback("UserPresence", serviceInstance);
                    case ApplicationType.KnowledgeBaseSharePoint:
                        return new AadConfigurationProviderWithFallback("KnowledgeBaseSharePoint", serviceInstance);
                    case ApplicationType.M365Licenses:
                        return new AadConfigurationProviderWithFallback("M365Licenses", serviceInstance);
                    default:
                        throw new NotImplementedException("Unknown application of type " + applicationType.ToString());
                }
            }

            /// <summary>
            /// Default configuration provider that uses basic app id, secret and tenantid.
            /// </summary>
            private class AadDefaultConfigurationProvider
            {
                /// <summary>
                /// Protected so that the fallback subclass reads configuration through the same
                /// service instance.
                /// </summary>
                protected readonly AzureAdService serviceInstance;

                public AadDefaultConfigurationProvider(AzureAdService serviceInstance)
                {
                    this.serviceInstance = serviceInstance ?? throw new ArgumentNullException(nameof(serviceInstance));
                }

                protected virtual string GetTenantId()
                {
                    // Cached under the shared key with an expiry argument of 10, so every type and
                    // provider sees the same default tenant.
                    return CacheUtil.GetOrCreateCachedItem(TenantIdCacheId, serviceInstance.GetTenantId, 10);
                }

                protected virtual string GetApplicationId()
                {
                    return serviceInstance.GetClientId();
                }

                protected virtual string GetClientSecret()
                {
                    // The default secret comes straight from the configuration key
                    // AAD_ClientSecret, not from the property service.
                    return serviceInstance.configuration[ConfigurationNames.ClientSecret];
                }

                /// <summary>
                /// The default provider reports false here, so for Mimerex authentication is
                /// available only through ShouldUseAuthentication.
                /// </summary>
                public virtual bool HasApplicationIdConfigured()
                {
                    return false;
                }


                /// <summary>
                /// A tenant passed by the caller overrides the default one. The id and secret go
                /// through the virtual getters, so subclasses change them while the tenant rule
                /// stays the same.
                /// </summary>
                public AadSetting GetAadSetting(string tenantId = null)
                {
                    return new AadSetting
                    {
                        TenantId = tenantId ?? this.GetTenantId(),
                        ApplicationId = this.GetApplicationId(),
                        Secret = this.GetClientSecret()
                    };
                }
            }

            /// <summary>
            /// Configuration provider that should use the extra configuration and if missing falls back to the default configuration loading (configured in appsettings).
            /// </summary>
            private class AadConfigurationProviderWithFallback : AadDefaultConfigurationProvider
            {
                /// <summary>
                /// Keys are the configuration name plus a suffix: for example, 'Intune' reads
                /// 'Intune_AAD_ApplicationId' and 'Intune_AAD_ApplicationSecret'.
                /// </summary>
                private const string AppIdConfigurationNameSuffix = "_AAD_ApplicationId";
                private const string AppSecretConfigurationNameSuffix = "_AAD_ApplicationSecret";
                private readonly string ConfigurationName;
                public AadConfigurationProviderWithFallback(string configurationName, AzureAdService serviceInstance) : base(serviceInstance)
                {
                    this.ConfigurationName = configurationName;
                }

                public override bool HasApplicationIdConfigured()
                {
                    return !string.IsNullOrWhiteSpace(serviceInstance.configuration[ConfigurationName + AppIdConfigurationNameSuffix]);
                }

                /// <summary>
                /// A blank type-specific id falls back to the global application id from the
                /// property service.
                /// </summary>
                protected override string GetApplicationId()
                {
                    var id = serviceInstance.configuration[ConfigurationName + AppIdConfigurationNameSuffix];
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        id = base.GetApplicationId();
                    }
                    return id;
                }

                /// <summary>
                /// The id and secret fall back independently, so a type can pair its own id with
                /// the shared AAD_ClientSecret.
                /// </summary>
                protected override string GetClientSecret()
                {
                    var secret = serviceInstance.configuration[ConfigurationName + AppSecretConfigurationNameSuffix];
                    if (string.IsNullOrWhiteSpace(secret))
                    {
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
}
