/*
 * Connects the back-end library's provider hooks to ASP.NET Core request state and host
 * configuration, then starts the library. Init must run before any library call, and ReleaseApi
 * disposes the library at shutdown. The nested providers create a new HttpContextAccessor on each
 * call. The accessor's storage is ambient per async flow, so every instance sees the request
 * running on the current flow. Through these providers the library gets the acting person,
 * database, organization, connection string and client address. It also gets cache settings,
 * Hangfire clients bound to the current request's connection string, and keyed access to
 * configuration.
 */
using Mimerex.API.Common;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.API.Setting.Hangfire;
using Mimerex.API.Utils;
using Mimerex.Context;
using Mimerex.Context.DB;
using Mimerex.Global.Connection;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Mimerex.RestApi
{
    /// <summary>
    /// Starts and releases the back-end library (Mimerex.API) for the REST API, as the custom apps
    /// web service does in its ApiUtils: the person of a call is the signed-in person of the
    /// current request.
    /// </summary>
    public static class MimerexApi
    {
        private static IConfiguration _configuration;

        public static void Init(IConfiguration configuration)
        {
            _configuration = configuration;

            // Every provider is assigned before LibraryLifecycle.Init, so they are all in place
            // when the library starts.
            ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider();
            ProviderSetting.WebServiceAuthenticationProvider = AzureADHelper.GetApiAuthProvider();
            ProviderSetting.CustomAppsClientService = new LocalInvokerClientService();
            ProviderSetting.BackgroundJobClientProvider = new BackgroundJobClientProvider();
            ProviderSetting.ExternalConfigurationProvider = new ConfigurationProvider(configuration);
            ProviderSetting.CacheSettingsProvider = new RestApiCacheSettingsProvider(configuration);

            // LibraryLifecycle.ServiceProvider is left unset here (the host's container is not
            // built yet), so the library builds its own.
            LibraryLifecycle.Init();

            DapperConfig.Config();
        }

        public static void ReleaseApi()
        {
            LibraryLifecycle.DisposeLibrary();
        }

        private static string GetConnectionString()
        {
            // The connection string is chosen by the request's host name, so each host can reach
            // its own database. Outside a request, the host passed is null.
            return ConnectionStringHelper.GetConnectionString(new HttpContextAccessor().HttpContext?.Request.Host.Value);
        }

        private class ApplicationContextProvider : IApplicationContextProvider
        {
            const string UnknownHost = "<unknown>";

            /// <summary>
            /// A request signed in with a tenant's SCIM secret (ScimAuth's Scim claim) runs as the
            /// SCIM application, the only one the core library's SCIM user import serves.
            /// </summary>
            public string GetApplicationName()
            {
                // The "== true" makes a missing request context fall through to the REST API's
                // name.
                return new HttpContextAccessor().HttpContext?.User.HasClaim("Scim", "true") == true ? "Scim" : "MIMEREX REST API";
            }

            /// <summary>
            /// The person signed in on the current request; the system person when there is none.
            /// </summary>
            public int GetCurrentPersonId()
            {
                var personId = PersonPrincipal.GetPersonIdFromHttpContext();
                // A value of zero or less means no signed-in person. That is the case outside a
                // request or when the token added no personId claim. The library then acts as the
                // system person.
                return personId > 0 ? personId : GetSystemPersonId();
            }

            private static int GetSystemPersonId()
            {
                // The system person's id is cached for thirty days under "PersonSystemId".
                return CacheUtil.GetOrCreateCachedItem<int>("PersonSystemId", () => Person.GetSystem().iPersonId,
                    TimeSpan.FromDays(30), CacheUtil.SpecialCacheFlags.None);
            }

            public string GetDatabaseName()
            {
                IDbContext dbContext = MimerexContext.DbContextProvider.GetCurrentContext();
                // The scope is opened only to read the connection's database name, and it is
                // disposed before returning.
                using (var scope = dbContext.GetScope())
                {
                    return scope.Connection.Database;
                }
            }

            public string GetOrganization()
            {
                var host = new HttpContextAccessor().HttpContext?.Request.Host.Value;
                // With multitenancy off, the organization is the empty string.
                return Multitenant.IsEnabled ? Multitenant.GetCurrentOrganizationName(host) : string.Empty;
            }

            public string GetConnectionString()
            {
                // Missing connection string is an error here rather than a null handed back to the
                // library.
                return MimerexApi.GetConnectionString() ?? throw new Exception("Connection string is not set");
            }

            /// <summary>
            /// The client's host name by reverse lookup (at most 1.5 seconds, cached for 15
            /// seconds per address); a failed lookup falls back to the REMOTE_HOST server variable.
            /// </summary>
            public string GetUserComputerName()
            {
                var httpContext = new HttpContextAccessor().HttpContext;
                try
                {
                    var ipAddress = httpContext?.Connection?.RemoteIpAddress?.ToString();
                    // A missing remote address yields "<unknown>" without a lookup.
                    return GetHostNameWithTimeout(ipAddress);
                }
                catch (Exception)
                {
                    // Reached only if something throws outside the cached lookup.
                    // IServerVariablesFeature is exposed mainly when hosted in IIS; elsewhere the
                    // result is "<unknown>".
                    return GetHostNameFromServerVariables(httpContext);
                }
            }

            private static string GetHostNameWithTimeout(string ipAddress, int timeoutMilliseconds = 1500)
            {
                if (string.IsNullOrEmpty(ipAddress))
                    return UnknownHost;

                // Results are cached per address for fifteen seconds, and only on this instance
                // (LocalOnly). Failed lookups are cached as "<unknown>" too, so a slow address
                // costs at most one timed-out lookup per fifteen seconds.
                return CacheUtil.GetOrCreateCachedItem(
                    "IpToHost_" + ipAddress,
                    () =>
                    {
                        try
                        {
                            using var cts = new CancellationTokenSource(timeoutMilliseconds);
                            // Blocks the request thread until the lookup ends. After
                            // timeoutMilliseconds the token cancels it, and the resulting
                            // exception becomes "<unknown>".
                            var ipHostEntry = System.Net.Dns.GetHostEntryAsync(ipAddress, cts.Token).GetAwaiter().GetResult();
                            return ipHostEntry?.HostName ?? UnknownHost;
                        }
                        catch (Exception)
                        {
                            return UnknownHost;
                        }
                    },
                    TimeSpan.FromSeconds(15),
                    CacheUtil.SpecialCacheFlags.LocalOnly);
            }

            private static string GetHostNameFromServerVariables(HttpContext context)
            {
                try
                {
                    var serverVariables = context?.Features.Get<Microsoft.AspNetCore.Http.Features.IServerVariablesFeature>();
                    if (serverVariables != null)
                    {
                        // The server variable goes through the same timed, cached lookup as the
                        // remote address.
                        return GetHostNameWithTimeout(serverVariables["REMOTE_HOST"]);
                    }
                }
                catch (Exception) { }

                return UnknownHost;
            }

            public string GetUserIPAddress()
            {
                var ipAddress = new HttpContextAccessor().HttpContext?.Connection?.RemoteIpAddress;
                // An IPv4 client seen over an IPv6 socket keeps its mapped "::ffff:" form here.
                return ipAddress is null ? UnknownHost : ipAddress.ToString();
            }
        }

        private class RestApiCacheSettingsProvider : ICacheSettingsProvider
        {
            private readonly IConfiguration configuration;

            public RestApiCacheSettingsProvider(IConfiguration configuration)
            {
                this.configuration = configuration;
            }

            /// <summary>
            /// A missing value means the local cache.
            /// </summary>
            public ICacheSettingsProvider.CacheMode GetCacheMode()
            {
                string cacheMode = configuration["CacheMode"];
                if (string.IsNullOrEmpty(cacheMode))
                    return ICacheSettingsProvider.CacheMode.Local;

                // Enum.Parse is case-sensitive here, so the value must name a CacheMode member
                // exactly; any other value throws.
                return Enum.Parse<ICacheSettingsProvider.CacheMode>(cacheMode);
            }

            public string GetCachePrefix()
            {
                string commonPrefix = configuration["CachePrefix"] ?? string.Empty;
                // The prefix always ends with an underscore. For example, "prod" gives "prod_",
                // and a missing CachePrefix gives "_".
                return $"{commonPrefix}_";
            }

            public string GetRedisConnectionString()
            {
                // Read from the ConnectionStrings section; null when the entry is absent.
                return configuration.GetConnectionString("RedisCache");
            }

            public string GetStorageConnectionString()
            {
                return configuration.GetConnectionString("StorageCache");
            }
        }

        private class BackgroundJobClientProvider : IBackgroundJobClientProvider
        {
            /// <summary>
            /// Each call builds a client from the connection string of the current request.
            /// </summary>
            public Func<Hangfire.IBackgroundJobClient> GetProvider() => () => MimerexBackgroundJob.MimerexBackgroundJobClientFactory(GetConnectionString())();
        }

        private class ConfigurationProvider : IExternalConfiguration
        {
            private readonly IConfiguration configuration;

            public ConfigurationProvider(IConfiguration configuration)
            {
                this.configuration = configuration;
            }

            /// <summary>
            /// Reads and writes go straight to the host's IConfiguration by key, with no caching of
            /// their own.
            /// </summary>
            public string this[string key]
            {
                get => configuration[key];
                set => configuration[key] = value;
            }
        }
    }
}
