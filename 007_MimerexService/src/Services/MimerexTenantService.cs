/*
 * Answers tenant questions from configuration. When multitenant mode is on at construction time, a
 * TenantCache is created and fed the tenants connection string. Each property reads configuration
 * again on every call and writes a log line. GetCurrentTenant finds the tenant whose connection
 * string matches the one DatabaseConfig currently returns.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.Global.Connection;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services;

/// <summary>
/// Resolves the tenant by config: a "MimerexTenants" connection string turns multitenant mode on.
/// </summary>
public class MimerexTenantService : IMimerexTenantService
{
    private readonly ILogger<MimerexTenantService> logger;
    private readonly IConfiguration configuration;
    /// <summary>
    /// Created only in the constructor and only in multitenant mode; it stays null otherwise.
    /// </summary>
    private readonly TenantCache? multitenantCache;

    public MimerexTenantService(
        ILogger<MimerexTenantService> logger,
        IConfiguration configuration)
    {
        this.logger = logger;
        this.configuration = configuration;

        if (IsMultitenantEnabled)
        {
            // The lambda reads configuration again whenever the cache asks for the connection
            // string.
            multitenantCache = new TenantCache(() => MultiTenantConnectionString);
        }
    }

    public bool IsMultitenantEnabled
    {
        get
        {
            logger.LogInformation("Getting MimerexTenants connectionstring");
            return configuration.GetConnectionString("MimerexTenants") != null;
        }
    }

    public string? MultiTenantConnectionString
    {
        get
        {
            logger.LogInformation("Getting MimerexTenants connectionstring");
            return configuration.GetConnectionString("MimerexTenants");
        }
    }

    public string? SingleTenantConnectionString
    {
        get
        {
            logger.LogInformation("Getting Db connectionstring");
            return configuration.GetConnectionString("Db");
        }
    }

    // null if not multitenant
    public IEnumerable<Tenant>? AllTenants
    {
        get
        {
            logger.LogInformation("Getting all tenants");
            return multitenantCache?.Tenants;
        }
    }

    /// <summary>
    /// Returns null in single-tenant mode. In multitenant mode it also returns null when no
    /// tenant's connection string equals the current one exactly.
    /// </summary>
    public Tenant? GetCurrentTenant()
    {
        if (!IsMultitenantEnabled)
        {
            return null;
        }

        string currentConnectionString = DatabaseConfig.GetConnectionString();

        // The null-forgiving operator assumes the cache exists, which holds whenever multitenant
        // mode was already on at construction.
        return AllTenants!.FirstOrDefault(t => t.ConnectionString == currentConnectionString);
    }

    public void RefreshCache()
    {
        logger.LogInformation("Refreshing tenant cache");

        // Does nothing in single-tenant mode because there is no cache.
        multitenantCache?.Refresh();
    }
}
