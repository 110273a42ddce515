using Mimerex.Global.Connection;
using NLog;
using System.Collections.Generic;

namespace Mimerex.Service.Services;

/// <summary>
/// Tenant resolution contract; multi-tenant mode is on when the tenant connection string is
/// configured.
/// </summary>
public interface ITenantService
{
    /// <summary>
    /// State of multitenant
    /// </summary>
    bool IsMultitenantEnabled { get; }

    /// <summary>
    /// All tenants from a cache maintained by this service. Null is returned when MT is not enabled.
    /// </summary>
    IEnumerable<Tenant>? AllTenants { get; }

    /// <summary>
    /// Connection string to single-tenant DB
    /// </summary>
    string SingleTenantConnectionString { get; }

    /// <summary>
    /// Connection string to multi-tenant DB
    /// </summary>
    string? MultiTenantConnectionString { get; }

    /// <summary>
    /// Returns tenant from cache of tenants whose connection string matches the current connection string.
    /// Null is returned when MT is not enabled.
    /// </summary>
    Tenant? GetCurrentTenant();

    /// <summary>
    /// Refresh tenant cache
    /// </summary>
    void RefreshCache();

    /// <summary>
    /// Diagnostics logger
    /// </summary>
    ILogger GetDiagnosticsLogger();
}
