using Mimerex.Global.Connection;
using System.Collections.Generic;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Provides tenant-centric helper methods for Mimerex applications.
    /// </summary>
    public interface IMimerexTenantService
    {
        /// <summary>
        /// Gets whether multitenancy is enabled
        /// </summary>
        bool IsMultitenantEnabled { get; }

        /// <summary>
        /// Gets all tenants that are accessible in current alvaotenants connection string.
        /// </summary>
        IEnumerable<Tenant> AllTenants { get; }

        /// <summary>
        /// Gets a connection string of single tenant single connection scenario.
        /// </summary>
        string SingleTenantConnectionString { get; }

        /// <summary>
        /// Gets a connection string of multiple tenants single connection string.
        /// </summary>
        string MultiTenantConnectionString { get; }

        /// <summary>
        /// Gets the current tenant
        /// </summary>
        Tenant GetCurrentTenant();

        /// <summary>
        /// Refreshes cached properties
        /// </summary>
        void RefreshCache();
    }
}
