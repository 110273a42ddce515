using Mimerex.API.Internal;
using Mimerex.Global.Connection;
using Mimerex.Service.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Resolves single- and multi-tenant connection strings and keeps a tenant cache only in
    /// multi-tenant mode.
    /// </summary>
    public class TenantService : ITenantService
    {
        private readonly ILogger<TenantService> logger;
        private readonly IConfiguration configuration;
        private readonly TenantCache? multitenantCache;

        public TenantService(ILogger<TenantService> logger, IConfiguration configuration)
        {
            this.logger = logger;
            this.configuration = configuration;

            // The cache exists only when the multi-tenant connection string is configured at
            // construction; otherwise it stays null for the service's lifetime.
            if (IsMultitenantEnabled)
            {
                // The lambda reads the connection string on each call rather than capturing the
                // value once.
                multitenantCache = new TenantCache(() => MultiTenantConnectionString);
            }
        }

        /// <summary>
        /// Returns state of multitenant
        /// </summary>
        public bool IsMultitenantEnabled
        {
            get
            {
                logger.LogInformation("Getting MimerexTenants connectionstring");
                // Multi-tenant mode is decided solely by whether the "MimerexTenants" connection
                // string is present, not by its content.
                return configuration.GetConnectionString("MimerexTenants") != null;
            }
        }

        /// <summary>
        /// Connection string to multi-tenant DB
        /// </summary>
        public string? MultiTenantConnectionString
        {
            get
            {
                logger.LogInformation("Getting MimerexTenants connectionstring");
                return configuration.GetConnectionString("MimerexTenants");
            }
        }

        /// <summary>
        /// Connection string to single-tenant DB
        /// </summary>
        public string SingleTenantConnectionString
        {
            get
            {
                logger.LogInformation("Getting Db connectionstring");
                return configuration.GetConnectionString("Db");
            }
        }

        /// <summary>
        /// All tenants from a cache maintained by this service. Returns null when MT is not enabled.
        /// </summary>
        public IEnumerable<Tenant> AllTenants
        {
            get
            {
                logger.LogInformation("Getting all tenants");
                // Null when no cache was built at construction, even if configuration has changed
                // since.
                return multitenantCache?.Tenants;
            }
        }

        /// <summary>
        /// Returns tenant from cache of tenants whose connection string matches the current connection string.
        /// Returns null in case there is not current tenant or when MT is not enabled.
        /// </summary>
        public Tenant? GetCurrentTenant()
        {
            // Re-reads configuration on each call; AllTenants is dereferenced only after this
            // check passes.
            if (!this.IsMultitenantEnabled)
            {
                return null;
            }

            var currentConnectionString = DatabaseConfig.GetConnectionString();

            // Matches by exact string equality, so differently formatted strings for the same
            // database do not match; returns null when no tenant matches.
            return this.AllTenants.FirstOrDefault(t => t.ConnectionString == currentConnectionString);
        }

        /// <summary>
        /// Refresh tenant cache
        /// </summary>
        public void RefreshCache()
        {
            logger.LogInformation("Refreshing tenant cache");
            // No-op when multi-tenant mode was off at construction.
            multitenantCache?.Refresh();
        }

        /// <summary>
        /// Diagnostics logger
        /// </summary>
        public NLog.ILogger GetDiagnosticsLogger()
        {
            return TenantDiagnosticsLog.Get();
        }
    }
}
