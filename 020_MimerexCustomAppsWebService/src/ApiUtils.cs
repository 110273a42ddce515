/*
 * Connects the shared Mimerex API library to this web service and tracks who the current caller
 * is. InitAPI stores the configuration in a static field and registers the nested provider classes
 * on ProviderSetting and MimerexContext. Those providers later read connection strings, cache
 * settings and configuration, either through that field or through their own copy. SetCurrentUser
 * keeps a per-async-flow ApiCallContext in CallContext. ApplicationContextProvider reads it back
 * and falls back to the cached system person when nothing is set. Client host names come from a
 * reverse DNS lookup with a short timeout and a short cache.
 */
using Mimerex.API.Context;
using Mimerex.API.Setting;
using Mimerex.API.Setting.Hangfire;
using Mimerex.CustomApps.WebService.AAD;
using Mimerex.Context.Provider;
using Mimerex.Context.DB;
using Mimerex.CustomApps.WebService.Infrastructure;
using Mimerex.Global;
using Mimerex.Global.Connection;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging.Abstractions;
using Mimerex.Context;
using Mimerex.API.Utils;

namespace Mimerex.CustomApps.WebService
{
    public static class ApiUtils
    {
        /// <summary>
        /// Key for the ApiCallContext in CallContext; SetContext and GetContext must both use it to
        /// reach the same slot.
        /// </summary>
        private const string CallContextKey = "WsToApiCallContext";

        /// <summary>
        /// Set only by InitAPI. The connection-string lambdas read it each time they run, so before
        /// InitAPI they see null.
        /// </summary>
        private static IConfiguration _configuration;

        /// <summary>
        /// Holds the person id for the current async flow; a null CurrentPerson means the system
        /// person is used.
        /// </summary>
        private class ApiCallContext
        {
            public int? CurrentPerson { get; set; }

            public ApiCallContext()
            {
                CurrentPerson = null;
            }
        }

        public static void SetCurrentUser(int? currentUser)
        {
            var ctx = ApiUtils.GetContext();
            // An object already visible in this flow is reused and changed in place, so any flow
            // holding that same object also sees the new id; a new object is made only when none
            // exists.
            ctx ??= new ApiCallContext();

            ctx.CurrentPerson = currentUser;
            // Storing it again makes a freshly created object visible. Passing null for
            // currentUser makes GetCurrentPersonId fall back to PersonSystemId.
            ApiUtils.SetContext(ctx);
        }

        public static void InitAPI(IServiceProvider services, IConfiguration configuration)
        {
            // Must come first, because the DB context provider and the job client lambdas read
            // this field whenever they run.
            _configuration = configuration;

            ProviderSetting.ApplicationContextProvider = new ApplicationContextProvider(services);
            ProviderSetting.WebServiceAuthenticationProvider = AzureADHelper.GetApiAuthProvider();
            ProviderSetting.CustomAppsClientService = new ApiCustomAppsClientService();
            MimerexContext.DbContextProvider = new AsyncDbContextProvider(() => _configuration?.GetConnectionString("Db"));
            ProviderSetting.BackgroundJobClientProvider = new BackgroundJobClientProvider();
            // This is a static field, so the last InitAPI call applies to every instance.
            BackgroundJobClientProvider.serviceProvider = services;

            LibraryLifecycle.ServiceProvider = services;
            // Runs after the context, authentication, client, database and job providers are
            // registered, and before the configuration and cache-settings providers are.
            LibraryLifecycle.Init();
            ProviderSetting.ExternalConfigurationProvider = new ConfigurationProvider(configuration);
            ProviderSetting.CacheSettingsProvider = new CustomAppsCacheSettingsProvider(configuration);
        }

        public static void DisposeAPI()
        {
            // Counterpart of the LibraryLifecycle.Init call in InitAPI.
            LibraryLifecycle.DisposeLibrary();
        }

        private static ApiCallContext GetContext()
        {
            // Returns null when nothing was stored for this flow or the stored value is not an
            // ApiCallContext.
            return CallContext.GetData(CallContextKey) as ApiCallContext;
        }

        private static void SetContext(ApiCallContext context)
        {
            CallContext.SetData(CallContextKey, context);
        }

        private class ApplicationContextProvider : IApplicationContextProvider
        {
            const string UnknownHost = "<unknown>";

            IServiceProvider ServiceProvider;
            public ApplicationContextProvider(IServiceProvider serviceProvider)
            {
                ServiceProvider = serviceProvider;
            }

            /// <summary>
            /// Cached for 30 days under the key PersonSystemId. A cache miss runs
            /// GetSystemPersonId, which opens its own SQL connection.
            /// </summary>
            public int PersonSystemId => CacheUtil.GetOrCreateCachedItem<int>("PersonSystemId", GetSystemPersonId, TimeSpan.FromDays(30), CacheUtil.SpecialCacheFlags.None);

            public string GetApplicationName()
            {
                return "MIMEREX Custom Apps WebService";
            }

            public int GetCurrentPersonId()
            {
                var ctx = ApiUtils.GetContext();
                // With no context, or with a null CurrentPerson, the result is the system person,
                // so calls made outside a user context act as the system.
                return ctx?.CurrentPerson != null ? ctx.CurrentPerson.Value : PersonSystemId;
            }

            public string GetDatabaseName()
            {
                IDbContext dbContext = MimerexContext.DbContextProvider.GetCurrentContext();
                // The scope is disposed right after the database name is read; only the name
                // string leaves the method.
                using (var scope = dbContext.GetScope())
                {
                    return scope.Connection.Database;
                }
            }

            public string GetOrganization()
            {
                return string.Empty;
            }

            public string GetConnectionString()
            {
                // Throws if InitAPI has not run or the Db connection string is missing.
                return _configuration?.GetConnectionString("Db") ?? throw new Exception("Connection string is not set");
            }

            public int GetSystemPersonId()
            {
                // Uses a direct SqlConnection rather than the DB context provider; the connection
                // closes when the using block ends.
                using (var connection = new SqlConnection(_configuration?.GetConnectionString("Db")))
                {
                    connection.Open();
                    return Person.GetSystem(connection, null).Id;
                }
            }

            public string GetUserComputerName()
            {
                var httpContext = ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext;
                // Any exception that escapes the DNS path falls back to the REMOTE_HOST server
                // variable.
                try
                {
                    var ipAddress = httpContext?.Connection?.RemoteIpAddress?.ToString();
                    return GetHostNameWithTimeout(ipAddress);
                }
                catch (Exception)
                {
                    return GetHostNameFromServerVariables(httpContext);
                }
            }

            public string GetUserIPAddress()
            {
                var ipAddress = ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.Connection?.RemoteIpAddress;
                // Returns <unknown> when there is no HTTP context, no connection or no remote
                // address.
                return ipAddress is null ? UnknownHost : ipAddress.ToString();
            }

            private static string GetHostNameWithTimeout(string ipAddress, int timeoutMilliseconds = 1500)
            {
                if (string.IsNullOrEmpty(ipAddress))
                    return UnknownHost;

                return CacheUtil.GetOrCreateCachedItem(
                    "IpToHost_" + ipAddress, // cache prefix to avoid collision with other cached items
                    () =>
                    {
                        try
                        {
                            // Cancels the lookup after 1500 ms by default. The call blocks the
                            // thread until the lookup finishes or is cancelled.
                            using var cts = new CancellationTokenSource(timeoutMilliseconds);
                            var ipHostEntry = System.Net.Dns.GetHostEntryAsync(ipAddress, cts.Token).GetAwaiter().GetResult();
                            return ipHostEntry?.HostName ?? UnknownHost;
                        }
                        catch (Exception)
                        {
                            // A timeout or failed lookup returns <unknown>, and that value is also
                            // cached for the 15 seconds.
                            return UnknownHost;
                        }
                    },
                    TimeSpan.FromSeconds(15), // cache time
                    CacheUtil.SpecialCacheFlags.LocalOnly
                );
            }

            private static string GetHostNameFromServerVariables(HttpContext context)
            {
                try
                {
                    // Applications behind a proxy server must configure the proxy to provide REMOTE_HOST in the http protocol header.
                    // If the proxy does not provide REMOTE_HOST, use REMOTE_ADDR to determine the client's resolved DNS hostname.
                    // - https://support.microsoft.com/en-us/help/812990/http-body-content-missing-when-using-proxied-web-applications

                    var serverVariables = context?.Features.Get<Microsoft.AspNetCore.Http.Features.IServerVariablesFeature>();
                    // A null context, or a host without IServerVariablesFeature, ends at
                    // <unknown>.
                    if (serverVariables != null)
                    {
                        var remoteHost = serverVariables["REMOTE_HOST"];
                        // The REMOTE_HOST value goes through the same cached, time-limited DNS
                        // lookup; an empty value yields <unknown>.
                        return GetHostNameWithTimeout(remoteHost);
                    }
                }
                catch (Exception) { }

                return UnknownHost;
            }
        }

        private class CustomAppsCacheSettingsProvider : ICacheSettingsProvider
        {
            private readonly IConfiguration configuration;

            public CustomAppsCacheSettingsProvider(IConfiguration configuration)
            {
                this.configuration = configuration;
            }

            /// <summary>
            /// A missing value means the local cache alone; an unknown name makes Enum.Parse throw.
            /// </summary>
            public ICacheSettingsProvider.CacheMode GetCacheMode()
            {
                string cacheMode = configuration["CacheMode"];
                if (string.IsNullOrEmpty(cacheMode))
                    return ICacheSettingsProvider.CacheMode.Local;

                return Enum.Parse<ICacheSettingsProvider.CacheMode>(cacheMode);
            }

            public string GetCachePrefix()
            {
                // For CachePrefix abc the result is abc_; when the key is missing the result is
                // just _.
                string commonPrefix = configuration["CachePrefix"] ?? string.Empty;
                return $"{commonPrefix}_";
            }

            public string GetRedisConnectionString()
            {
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
            /// Each time it is invoked, it reads the Db connection string, builds a factory from it
            /// and calls that factory at once.
            /// </summary>
            private static readonly Func<Hangfire.IBackgroundJobClient> provider = () => MimerexBackgroundJob.MimerexBackgroundJobClientFactory(_configuration?.GetConnectionString("Db"))();
            public static IServiceProvider serviceProvider;

            public Func<Hangfire.IBackgroundJobClient> GetProvider() => provider;
        }

        private class ConfigurationProvider : IExternalConfiguration
        {
            private readonly IConfiguration configuration;

            public ConfigurationProvider(IConfiguration configuration)
            {
                this.configuration = configuration;
            }

            /// <summary>
            /// Reads are allowed only when the direct caller is the Mimerex.API assembly; any
            /// other caller gets an exception. Writes are not restricted.
            /// </summary>
            public string this[string key] 
            {
                get
                {
                    // The is pattern compares the name exactly and case-sensitively; a null
                    // assembly or a null name fails the match.
                    if (System.Reflection.Assembly.GetCallingAssembly()?.GetName()?.Name is "Mimerex.API")
                        return configuration[key];

                    throw new Exception("Access to configuration is not allowed.");
                }
                set
                {
                    configuration[key] = value;
                }
            }
        }
    }
}
